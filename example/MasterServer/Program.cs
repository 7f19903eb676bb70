// The master server's start: loads its scene and runs the player loop on the clock, reading
// commands beside it. MASTER_PORT sets the port (default 7777).
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        MasterScene.Build(int.Parse(Environment.GetEnvironmentVariable("MASTER_PORT") ?? "7777"));
        PlayerLoop.PlayRealTime(Console.In);
    }
}
