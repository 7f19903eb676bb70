/*
 * Tests the report mail and the ad and analytics output. The mail test starts a local MailServer
 * that stores what it receives in a new temp folder. It drives the real client as a separate
 * dotnet process through RunClient, which writes commands to the client's standard input and
 * returns everything the client printed. The ad test runs in-process: it seeds the rounds counter
 * in PlayerPrefs so that an interstitial is due, then reads the ad and analytics lines from the
 * screen log.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using MimeKit;
using UnityEngine;
using Xunit;

public class ServicesTests
{
    [Fact]
    public void TheReportMailReachesTheMailServer_NothingIsSentWithoutNetwork_AFailedSendSaysSo()
    {
        // A new GUID for each run keeps older mails out of the folder, so 1.eml is the first mail
        // of this run.
        string folder = Path.Combine(Path.GetTempPath(), "mails-" + System.Guid.NewGuid());
        var mailServer = new MailServer(folder);
        string cert = Path.Combine(folder, "localhost.crt");
        Directory.CreateDirectory(folder);
        mailServer.Start(25, cert);
        // The finally block stops the server even when an assertion fails.
        try
        {
            // The client runs as its README start, trusting the stand-in's certificate.
            string prefs = Client.NewPrefs();
            string screen = RunClient(prefs, "click FirstRun/BtnOk", "click BtnReport", "type Report/Text The game froze after a take",
                "type Report/Email me@example.org", "click Report/BtnSend", "screen", "quit");
            Assert.Equal(1, mailServer.received);
            string body = MimeMessage.Load(Path.Combine(folder, "1.eml")).TextBody;
            // The body must be the report text, the RuleSet string stored in the prefs file, and
            // the typed email, separated by blank lines; CRLF is turned into LF and the result
            // trimmed before comparing.
            string rules = System.Text.Json.JsonDocument.Parse(File.ReadAllText(prefs)).RootElement.GetProperty("RuleSet").GetString();
            Assert.Equal("The game froze after a take\n\n" + rules + "\n\nme@example.org", body.Replace("\r\n", "\n").Trim());
            Assert.Contains("Text \"Report sent. Thank you!\"", screen);

            // This run reuses the prefs, so it skips the first-run click. Its last argument
            // contains '=', so RunClient sets it as an environment variable instead of sending it
            // as a command. The count staying at 1 shows that nothing was sent.
            screen = RunClient(prefs, "click BtnReport", "click Report/BtnSend", "screen", "quit", "UNITY_NETWORK=unreachable");
            Assert.Contains("Text \"Could not send the report. Check the connection\"", screen);
            Assert.Equal(1, mailServer.received);
        }
        finally
        {
            mailServer.Stop();
        }
        // With no mail server to take it, the report says it was not sent.
        Assert.Contains("Text \"Could not send the report. Check the connection\"", RunClient(Client.NewPrefs(), "click FirstRun/BtnOk", "click BtnReport", "click Report/BtnSend", "screen", "quit"));

        // RunClient is a local function and captures cert from the enclosing test.
        string RunClient(string prefs, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "Client.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.Environment["UNITY_PLAYERPREFS"] = prefs;
            start.Environment["SMTP_ADDRESS"] = "localhost";
            start.Environment["SSL_CERT_FILE"] = cert;
            // Only the text before the first '=' and the text up to the next '=' are used, so
            // "A=b=c" would set A to "b".
            foreach (string setting in commands.Where(c => c.Contains('='))) start.Environment[setting.Split('=')[0]] = setting.Split('=')[1];
            using (Process client = Process.Start(start))
            {
                // Standard error is drained asynchronously and thrown away, so a full stderr pipe
                // cannot stall the client while the test reads stdout.
                client.ErrorDataReceived += (sender, e) => { };
                client.BeginErrorReadLine();
                foreach (string command in commands.Where(c => !c.Contains('='))) client.StandardInput.WriteLine(command);
                // Closing stdin ends the command list. ReadToEnd returns once the client closes
                // its output, and WaitForExit then waits for the process to finish.
                client.StandardInput.Close();
                string output = client.StandardOutput.ReadToEnd();
                client.WaitForExit();
                return output;
            }
        }
    }

    /// <summary>
    /// Splitting gives one piece more than there are matches: "a x b x" split on "x" gives 3
    /// pieces, so the count is 2.
    /// </summary>
    static int Count(string text, string part) { return text.Split(part).Length - 1; }

    [Fact]
    public void TheInterstitialShowsOnceAfterTwentyRounds_EachGameEndSendsTheAnalyticsEvents()
    {
        GameManager gm = SingleGameTests.StartWithRules(Client.NewPrefs(), 2, false);
        gm.ruleControl.rules.reshuffleSameSuit = false;
        gm.ruleControl.SaveRuleSet(true);
        // A count of 21 is over the twenty rounds of the test name, so Play must show the
        // interstitial once and reset the counter to 0.
        PlayerPrefs.SetInt("RoundsSinceAdvertising", 21);
        Client.Do("click BtnPlay");
        Assert.Equal(1, Count(Client.screen.ToString(), "[ad] interstitial ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX shown"));
        Assert.Equal(0, PlayerPrefs.GetInt("RoundsSinceAdvertising"));

        // An empty set is passed because this test only needs the game to end, not particular
        // kinds of move.
        SingleGameTests.PlayToEnd(gm, new System.Collections.Generic.HashSet<string>());
        string screen = Client.screen.ToString();
        Assert.Contains("[analytics] settings: isSingle=True, language=English, isLandscape=False, sound=2, powerSaving=False, animationSpeed=2, difficulty=0, sort=3, isAutoTurn=False, isAutoDefenceConfirm=True", screen);
        Assert.Contains("[analytics] rules: nPlayers=2, decksize=0, izPorDuraka=False, attackOnlyNeighbors=False, isTransfer=False, isSpadesBySpades=False, firstDefendFiveCards=True, maxAtackSix=True, noAtackIfPlayerTake=False, firstTurnNotTransfer=False", screen);
        Assert.Contains("[analytics] rules2: isTrumpDiamonds=False, reshuffleSameSuit=False, equallyEndDistribution=False", screen);

        // The next round raises the counter from 0 to 1, and "shown" still occurs once, so no
        // second ad appears.
        Client.Do("click BtnNext");
        Assert.Equal(1, Count(Client.screen.ToString(), "shown"));
        Assert.Equal(1, PlayerPrefs.GetInt("RoundsSinceAdvertising"));
    }
}
