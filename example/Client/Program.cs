// The game client's start: loads the client scene and runs the player loop on typed commands.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // The error report's mail server; SMTP_ADDRESS=localhost points it at the stand-in.
        Const.SMTP_ADDRESS = Environment.GetEnvironmentVariable("SMTP_ADDRESS") ?? Const.SMTP_ADDRESS;
        ClientScene.Build();
        PlayerLoop.Play(Console.In);
    }
}
