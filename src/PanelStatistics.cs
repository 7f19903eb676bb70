/*
 * Shows stored win counts, game counts and win percentages for single and multiplayer rows,
 * reading them from PlayerPrefs. Activate and Reset both refresh the single and multi rows through
 * ShowStat, and Reset first zeroes the stored counters.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelStatistics : PanelControl {

    public GameObject[] singleStats;
    public GameObject[] multiStats;

    public override void Activate()
    {
        if (!isInitialized)
            Initialize();

        base.Activate();        
        ShowStat(singleStats, "Single");
        ShowStat(multiStats, "Multi");
    }

    private void ShowStat(GameObject[] stats, string type)
    {
        for (int i = 0; i < stats.Length; i++)
        {
            // Row i maps to key suffix 2 + i, so the first row reads "statSingleWins2" and
            // "statSingleGames2".
            string statNameWin = "stat" + type + "Wins" + (2 + i);
            string statNameGames = "stat" + type + "Games" + (2 + i);

            if (!PlayerPrefs.HasKey(statNameWin))                
                PlayerPrefs.SetInt(statNameWin, 0);

            if (!PlayerPrefs.HasKey(statNameGames))
                PlayerPrefs.SetInt(statNameGames, 0);

            int wins = PlayerPrefs.GetInt(statNameWin);
            int games = PlayerPrefs.GetInt(statNameGames);

            // Index 0 is skipped, so each row needs at least four Text children in hierarchy
            // order.
            Text[] txtStats = stats[i].GetComponentsInChildren<Text>();
            txtStats[1].text = "" + wins;
            txtStats[2].text = "" + games;
            // Integer division truncates, so 2 wins in 3 games shows 66 %. Zero games shows "-"
            // instead of dividing by zero.
            if (games != 0)
                txtStats[3].text = ((100 * wins) / games) + " %";
            else
                txtStats[3].text = "-";
        }
    }

    public void Reset()
    {
        // Zeroes the keys for suffixes 2 to 4, then redraws the rows.
        for (int i = 2; i <= 4; i++)
        {
            PlayerPrefs.SetInt("statSingleWins" + i, 0);
            PlayerPrefs.SetInt("statSingleGames" + i, 0);
            PlayerPrefs.SetInt("statMultiWins" + i, 0);
            PlayerPrefs.SetInt("statMultiGames" + i, 0);
        }
        ShowStat(singleStats, "Single");
        ShowStat(multiStats, "Multi");
    }

}
