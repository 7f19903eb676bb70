/*
 * Binds one localized Dropdown to a setting named by the rule key. Three keys map to fields of
 * RuleControl.rules and three map to PlayerPrefs integers. OnEnable copies the stored value into
 * the dropdown each time the object is enabled, and OnChangeValue writes the user's choice back,
 * saving the rule set when a Rules field changed. Options and the list height are built once in
 * Awake from maxValue.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RuleDropdown : MonoBehaviour
{
    [Header("Parameters")]
    public string rule;
    public int maxValue;
    public int defaultValue;

    [Header("Properties")]
    [Header("Links")]
    Dropdown dropdown;
    int value;
    RuleControl ruleControl;
    GameManager gm;
    bool isListen;

    //-------------------------------------------------------------------
    // audoiwake
    //-------------------------------------------------------------------
    void Awake()
    {
        gm = GameManager.instance;
        // The label is the localized value of the rule key itself; option texts use the key with a
        // V suffix.
        GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue(rule);
        ruleControl = GetComponentInParent<RuleControl>();
        dropdown = GetComponentInChildren<Dropdown>();
        // Options are built before the listener is added and before OnEnable assigns a value
        // index.
        SetOptions();
        dropdown.onValueChanged.AddListener(OnChangeValue);
    }

    //-------------------------------------------------------------------
    // on enable
    //-------------------------------------------------------------------
    void OnEnable()
    {
        if (rule == Key.nPlayers)
        {
            // nPlayers is shown offset by two, so option 0 means two players and the default of
            // four players selects option 2.
            value = ruleControl.rules.nPlayers - 2;
        }
        else if (rule == Key.deckSize)
        {
            value = ruleControl.rules.deckSise;
        }
        else if (rule == Key.ifTrumpIsSpade)
        {
            value = ruleControl.rules.ifTrumpIsSpade;
        }
        else if (isPlayerPrefSettings())
        {
            value = GetPlayerPref();
        }

        // Setting dropdown.value raises onValueChanged, so isListen is false during the assignment
        // to keep that change from being saved or clicked. Keys matched by none of the branches
        // above keep the field's previous value, which is zero at first.
        isListen = false;
        dropdown.value = value;
        isListen = true;
    }

    bool isPlayerPrefSettings()
    {
        if (rule == Key.animationSpeed || rule ==Key.difficulty || rule == Key.sort)
        {
            return true;
        }
        return false;
    }

    //-------------------------------------------------------------------
    // dropdown player prefs
    //-------------------------------------------------------------------
    int GetPlayerPref()
    {
        // A missing preference is created with defaultValue, so the first read both stores and
        // returns it.
        if (!PlayerPrefs.HasKey(rule))
        {
            PlayerPrefs.SetInt(rule, defaultValue);
        }

        return PlayerPrefs.GetInt(rule);
    }

    void OnChangeValue(int v)
    {
        if (isListen)
        {
            gm.soundManager.PlayClick();
            value = v;

            // PlayerPrefs-backed settings are written directly and never touch the rule set.
            if (isPlayerPrefSettings())
            {
                PlayerPrefs.SetInt(rule, value);
            }
            else
            {
                if (rule == Key.nPlayers)
                {
                    // This reverses the offset from OnEnable: option 2 stores four players.
                    ruleControl.rules.nPlayers = value + 2;
                }
                else if (rule == Key.deckSize)
                {
                    ruleControl.rules.deckSise = value;
                }
                else if (rule == Key.ifTrumpIsSpade)
                {
                    ruleControl.rules.ifTrumpIsSpade = value;
                }

                // Any other key also reaches this save, and passing true deletes the saved game.
                ruleControl.SaveRuleSet(true);
            }
        }
    }

    //-------------------------------------------------------------------
    // set options
    //-------------------------------------------------------------------
    void SetOptions()
    {
        List<string> list = new List<string>();
        // Builds maxValue + 1 options, read from the keys rule + "V" + 0 through rule + "V" +
        // maxValue.
        for (int t = 0; t <= maxValue; t++)
        {
            list.Add(gm.localizationManager.GetLocalizedValue(rule + "V" + t));
        }
        dropdown.options.Clear();
        dropdown.AddOptions(list);
        RectTransform rt = dropdown.template.GetComponent<RectTransform>();

        int nStrings;
        // Orientation is read once, when Awake runs, so a later change of orientation does not
        // resize this list.
        if (Tools.GetBoolPlayerPref(Key.isLandscape))
        {
            nStrings = GetComponent<HeightControl>().nHorizontalStrings;
        }
        else
        {
            nStrings = GetComponent<HeightControl>().nVerticalStrings;
        }

        // Template height is options × option height × lines per option + 10; maxValue 2 with one
        // line gives 3 × HEIGHT_OF_DROPDOWN_OPTION + 10.
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, (maxValue + 1) * Const.HEIGHT_OF_DROPDOWN_OPTION * nStrings + 10);
    }
   
}
