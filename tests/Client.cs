using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Starts the game client in this process as the README's start does, on its own PlayerPrefs
/// file, and plays it by clicks as a person would.
/// </summary>
static class Client
{
    public static StringWriter screen = new StringWriter();

    public static string NewPrefs()
    {
        return Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
    }

    public static int FreePort()
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public static GameManager Start(string prefs)
    {
        GameManager.instance = null;
        PlayerLoop.Reset();
        PlayerLoop.output = screen = new StringWriter();
        Debug.log = Environment.GetEnvironmentVariable("TEST_LOG") != null ? new StreamWriter(Environment.GetEnvironmentVariable("TEST_LOG")) { AutoFlush = true } : TextWriter.Null;
        PlayerPrefs.path = prefs;
        ClientScene.Build();
        PlayerLoop.LoadScene();
        PlayerLoop.Run(1);
        return GameManager.instance;
    }

    public static void Do(string command)
    {
        PlayerLoop.Execute(command);
    }

    /// <summary>Selects a card of the player's hand and plays it with a second click.</summary>
    public static void Play(CardControl card)
    {
        PlayerLoop.Click(card.gameObject);
        PlayerLoop.Click(card.gameObject);
        PlayerLoop.Run(0.1f);
    }

    /// <summary>Runs game time until the player has the turn or the end message shows.</summary>
    public static bool WaitForTurn(GameManager gm, float seconds = 60)
    {
        float until = Time.time + seconds;
        while (Time.time < until)
        {
            if (gm.msgEndGame.isActive) return false;
            if (IsPlayerTurn(gm)) return true;
            PlayerLoop.Run(0.2f);
        }
        throw new TimeoutException("the player never got the turn");
    }

    /// <summary>The player has the turn; on an empty table it shows no button, a card opens it.</summary>
    public static bool IsPlayerTurn(GameManager gm)
    {
        HumanControl human = gm.table.humanControl;
        return human.isPlayerTurn && (gm.table.state == State.FirstAtack || human.buttonBito.interactable || human.buttonTake.interactable);
    }

    public static CardControl[] HandCards(GameManager gm)
    {
        return gm.hands[0].cardControls.ToArray();
    }
}
