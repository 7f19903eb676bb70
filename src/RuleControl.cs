/*
 * Keeps the active Rules object, which is stored in PlayerPrefs under "RuleSet" as JSON. On the
 * first launch GetRuleSet writes the default rules together with default user settings and
 * appearance choices; on later launches it applies one-time changes gated by marker keys.
 * LoadRules then reloads the stored rules and shows or hides the setting rows that depend on other
 * rules. SaveRuleSet writes the current Rules back and flags the settings panel as changed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class RuleControl : MyMonoBehaviour
{
    [Header("Parameters")]
    public GameObject prefabSpecialRule;
    public GameObject prefabSpecialDrawRule;
    public GameObject prefabSpecialScoreRule;

    [Header("Links")]
    public GameObject ruleIfTrumpIsSpade;
    public GameObject ruleIsColorJokers;
    public GameObject ruleFirstTurnNotTransfer;

    [Header("Properties")]
    public int gameType;
    public List<GameObject> specialRules = new List<GameObject>();
    public Rules rules;
    public PanelSettings panelSettings;

    //------------------------------------
    // initialization
    //------------------------------------
    public void Initialize()
	{
        SetGameManagerLink();
        // panelSettings must be set before LoadRules, because a first launch calls SaveRuleSet,
        // which writes panelSettings.isRulesChanged.
        panelSettings = GetComponent<PanelSettings>();

        LoadRules();
    }

    //------------------------------------
    // load rules
    //------------------------------------
    public void LoadRules()
    {
        // The returned object is a fresh parse of the stored JSON and replaces any Rules instance
        // assigned inside GetRuleSet.
        rules = GetRuleSet();
        SetRulesinSettings();
    }

    //------------------------------------
    // get rule set
    //------------------------------------
    public Rules GetRuleSet()
    {
        // No stored rule set means a first launch: the defaults are saved and every setting below
        // is written, overwriting any value already stored under those keys.
        if (!PlayerPrefs.HasKey("RuleSet"))
        {
            Debug.Log("Set Default Rules");
            GameManager.instance.firstRunPanel.Open();

            rules = DefaultRules.Get();

            // false keeps any saved game; the marker keys set after this block stop the later
            // one-time changes from running on top of these defaults.
            SaveRuleSet(false);

            //-----------------------------------------------------------------------
            // set settings
            //-----------------------------------------------------------------------
            Tools.SetBoolPlayerPref(Key.isLandscape, false);
            PlayerPrefs.SetInt(Key.sound, 2);
            Tools.SetBoolPlayerPref(Key.powerSaving, false);
            PlayerPrefs.SetInt(Key.animationSpeed, 1);
            PlayerPrefs.SetInt(Key.difficulty, 0);
            PlayerPrefs.SetInt(Key.sort, 3);
            Tools.SetBoolPlayerPref(Key.isAutoTurn, false);
            Tools.SetBoolPlayerPref(Key.isAutoDefenceConfirm, true);
            PlayerPrefs.SetString(Key.playerName, gm.localizationManager.GetLocalizedValue(Key.player));
            PlayerPrefs.SetString(Key.botName1, gm.localizationManager.GetLocalizedValue(Key.flint));
            PlayerPrefs.SetString(Key.botName2, gm.localizationManager.GetLocalizedValue(Key.silver));
            PlayerPrefs.SetString(Key.botName3, gm.localizationManager.GetLocalizedValue(Key.pew));
            PlayerPrefs.SetInt(Pref.deck, 0);
            PlayerPrefs.SetInt(Pref.back, 4);
            PlayerPrefs.SetInt(Pref.background, 3);
        }
        else
        {
            // Each marker key gates a one-time change to stored data; all three markers are set
            // after this block, so each change runs at most once until PlayerPrefs is cleared.
            if (!PlayerPrefs.HasKey("FirstStart103"))
            {
                // The stored rules are parsed, maxAtackSix is forced on, and the result is saved
                // back.
                rules = JsonUtility.FromJson<Rules>(PlayerPrefs.GetString("RuleSet"));
                rules.maxAtackSix = true;
                SaveRuleSet(false);
            }

            if (!PlayerPrefs.HasKey("FirstStart110"))
            {
                Tools.SetBoolPlayerPref(Key.isAutoDefenceConfirm, true);
            }

            // first run message is shown for russian language only
            if (!PlayerPrefs.HasKey("FirstStart116") && Application.systemLanguage == SystemLanguage.Russian)
            {
                GameManager.instance.firstRunPanel.Open();
                // After a short delay, the coroutine overwrites the first Text found under the
                // opened panel.
                StartCoroutine(ShowFirstRunMessage());
            }
        }
        PlayerPrefs.SetInt("FirstStart103", 1);
        PlayerPrefs.SetInt("FirstStart110", 1);
        PlayerPrefs.SetInt("FirstStart116", 1);

        return JsonUtility.FromJson<Rules>(PlayerPrefs.GetString("RuleSet"));
    }

    IEnumerator ShowFirstRunMessage()
    {
        yield return new WaitForSeconds(0.01f);
        GameManager.instance.firstRunPanel.GetComponentInChildren<Text>().text = "Для разработки хороших приложений требуется время и ресурсы. Мы хотим и дальше улучшать игру, добавить онлайн-версию, а также разрабатывать новые игры для вас. Но без финансовой поддержки это сделать невозможно. Надеемся, вы поймете почему мы включаем с этой версии рекламу.\nЕе не будет много. И уж точно она не будет появляться на каждый чих.\n\nСпасибо за понимание и приятной игры!";
    }

    //------------------------------------
    // save rulesets
    //------------------------------------
    public void SaveRuleSet(bool removeSave)
    {
        // RuleDropdown passes true, so changing a rule deletes the entry under Key.save;
        // GetRuleSet passes false.
        if (removeSave)
        {
            PlayerPrefs.DeleteKey(Key.save);
        }

        // This is also set by the first-launch save in GetRuleSet; PanelSettings.Activate clears
        // it again.
        panelSettings.isRulesChanged = true;
        PlayerPrefs.SetString("RuleSet", JsonUtility.ToJson(rules));
    }

    //------------------------------------
    // set rules
    //------------------------------------
    void SetRulesinSettings()
    {
         // Each dependent row is visible exactly when its controlling rule is on:
         // ruleIfTrumpIsSpade follows isSpadesBySpades, and ruleFirstTurnNotTransfer follows
         // isTransfer.
         if (rules.isSpadesBySpades)
        {
            ruleIfTrumpIsSpade.SetActive(true);
        }
        else
        {
            ruleIfTrumpIsSpade.SetActive(false);
        }

        if (rules.isTransfer)
        {
            ruleFirstTurnNotTransfer.SetActive(true);
        }
        else
        {
            ruleFirstTurnNotTransfer.SetActive(false);
        }
    }

    //------------------------------------
    // refresh special rules
    //------------------------------------
    public void RefreshSpecialRules()
    {
    }

    public bool isScoreSpecialRule (string rule)
    {
        // True for the four scoring keys and false for any other string, including null.
        if (rule == Key.scoreCard || rule == Key.subtractIfLastCard ||
            rule == Key.scoreIfRemainCard || rule == Key.scoreIfRemainCards)
        {
            return true;
        }

        return false;
    }
    //------------------------------------
    // clear special rule
    //------------------------------------
    public void ClearEmptySpecialRules()
    {
    }
}
