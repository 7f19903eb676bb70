// The game client's start: loads the client scene and runs the player loop on typed commands.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        ClientScene.Build();
        PlayerLoop.Play(Console.In);
    }
}
