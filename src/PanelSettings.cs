/*
 * Drives the settings window. Five tab buttons each show one content panel and hide the others,
 * and the chosen tab is drawn in activeColor with white text. Activate clears isRulesChanged,
 * which RuleControl.SaveRuleSet sets, so OnOkClick raises rulesClosedAndChanged only when rules
 * were saved while the window was open. Each time the window opens, every panel's scroll content
 * is resized to fit its height controls.
 */
using UnityEngine;
using UnityEngine.UI;

public  class PanelSettings : PanelControl
{
    public Button btnSettings;
    public Button btnMainRules;
    public Button btnSpecialCards;
    public Button btnSpecialRules;
    public Button btnScoringRules;

    public Button btnOk;

    public GameObject pnlSettings;
    public GameObject pnlMainRules;
    public GameObject pnlSpecialCards;
    public GameObject pnlSpecialRules;
    public GameObject pnlScoringRules;

    public Color activeColor;
    public Color inactiveColor;
    Color inactiveTextColor;

    public Button[] buttons;
    public GameObject[] panels;

    [Header("Variables")]
    public int type;
    public bool isRulesChanged;

    //------------------------------------------------
    // initialization
    //------------------------------------------------
    public override void Initialize()
    {
        base.Initialize();
        // buttons and panels are filled in the same tab order, and DisablePanels resets every
        // entry of both, so a new tab has to be added to both arrays.
        buttons = new Button[] { btnSettings, btnMainRules, btnSpecialCards, btnSpecialRules, btnScoringRules };
        panels = new GameObject[] { pnlSettings, pnlMainRules, pnlSpecialCards, pnlSpecialRules, pnlScoringRules };
        activeColor = Tools.ConvertColor(0, 0, 0, 150);
        // The inactive colors are read from the settings button before SetButtonActive recolors
        // it; DisablePanels later restores every button to these captured colors.
        inactiveColor = btnSettings.image.color;
        inactiveTextColor = btnSettings.GetComponentInChildren<Text>().color;

        // Only the button is highlighted here; no panel is shown or hidden.
        SetButtonActive(btnSettings);
        btnSettings.onClick.AddListener(OnButtonSettingsClick);
        btnMainRules.onClick.AddListener(OnButtonMainRulesClick);
        btnSpecialCards.onClick.AddListener(OnButtonSpecialCardsClick);
        btnSpecialRules.onClick.AddListener(OnButtonSpecialRulesClick);
        btnScoringRules.onClick.AddListener(OnButtonScoringRulesClick);
        btnOk.onClick.AddListener(OnOkClick);
    }

    //------------------------------------------------
    // set current button darker
    //------------------------------------------------
    void SetButtonActive(Button button)
    {
        button.image.color = activeColor;
        button.GetComponentInChildren<Text>().color = Color.white;
    }

    //------------------------------------------------
    // on activate
    //------------------------------------------------
    public override void Activate()
    {
        base.Activate();
        // Cleared on each opening, so the flag reflects only saves made while this window is open.
        isRulesChanged = false;

        AdjustHeightOfPanels();
    }

    //------------------------------------------------
    // events for buttons
    //------------------------------------------------
    void OnButtonSettingsClick()
    {
        // Every panel is hidden and every button is reset first, so exactly one tab is active
        // after each click.
        DisablePanels();
        pnlSettings.SetActive(true);
        SetButtonActive(btnSettings);
    }

    public void OnButtonMainRulesClick()
    {
        DisablePanels();
        pnlMainRules.SetActive(true);
        SetButtonActive(btnMainRules);
    }

    void OnButtonSpecialCardsClick()
    {
        DisablePanels();
        pnlSpecialCards.SetActive(true);
        SetButtonActive(btnSpecialCards);
    }
    void OnButtonSpecialRulesClick()
    {
        DisablePanels();
        pnlSpecialRules.SetActive(true);
        SetButtonActive(btnSpecialRules);
    }

    void OnButtonScoringRulesClick()
    {
        DisablePanels();
        pnlScoringRules.SetActive(true);
        SetButtonActive(btnScoringRules);
    }

    //------------------------------------------------
    // event for main ok button
    //------------------------------------------------
    void OnOkClick()
    {
        // Requires a RuleControl on this same GameObject, and runs before the window closes.
        GetComponent<RuleControl>().ClearEmptySpecialRules();
        Close();

        // The event is raised after Close, and only when SaveRuleSet ran after the last Activate.
        if (isRulesChanged == true)
        {
            gm.eventManager.rulesClosedAndChanged.Invoke();
        }
    }

    //------------------------------------------------
    // disable panels
    //------------------------------------------------
    void DisablePanels()
    {
        foreach (GameObject go in panels)
        {
            go.SetActive(false);
        }
        foreach (Button button in buttons)
        {
            button.image.color = inactiveColor;
            button.GetComponentInChildren<Text>().color = inactiveTextColor;
        }
    }

    //------------------------------------------------
    // adjust height of panel scroll area
    //------------------------------------------------
    public void AdjustHeightOfPanels()
    {
        foreach (GameObject panel in panels)
        {
            // GetComponentsInChildren without includeInactive skips inactive objects, so hidden
            // rows add no height.
            HeightControl [] hcs = panel.GetComponentsInChildren<HeightControl>();
            // Content height is 100 plus each control's height and 10 spacing; three controls 80
            // high give 100 + 3 × 90 = 370.
            float height = 100;

            foreach (HeightControl hc in hcs)
            {
                height += hc.GetComponent<RectTransform>().sizeDelta.y + 10;
            }

            // Each panel needs a ScrollRect; only the height of its content changes, and the width
            // is kept.
            RectTransform rt = panel.GetComponent<ScrollRect>().content;
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
        }
    }
}
