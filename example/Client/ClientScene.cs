// The game client's scene, built in code as Unity would load it from the scene file: every object
// with the links the inspector gives it, the buttons wired as the inspector wires them, sprites as
// blank placeholders named by their field.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Build is the only public entry. It fills GameManager first, then the canvas, the card prefab and
/// each panel, passing gm and the canvas transform down so that every builder stores what it makes
/// into fields of components created earlier in the same run.
/// </summary>
public static class ClientScene
{
    /// <summary>
    /// SetParent with worldPositionStays false keeps the new object's local values, and the
    /// position is then written as local, so (x, y) is an offset inside the parent with z always 0.
    /// A null parent leaves the object at the scene root.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>
    /// Each call makes its own 1×1 texture and a sprite over all of it, pivot at the bottom-left
    /// corner; the given name is the only thing that tells these sprites apart.
    /// </summary>
    static Sprite Blank(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        Text label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Image Picture(string name, Transform parent, Sprite sprite = null)
    {
        Image image = Make(name, parent).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    /// <summary>
    /// The caption is a child named Text under the button. A null onClick adds no listener here, so
    /// such a button comes back from this builder with nothing wired to it.
    /// </summary>
    static Button MakeButton(string name, Transform parent, string label, UnityAction onClick = null, float x = 0, float y = 0)
    {
        GameObject go = Make(name, parent, x, y);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        Label("Text", go.transform, label);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static InputField Input(string name, Transform parent)
    {
        return Make(name, parent).AddComponent<InputField>();
    }

    // A panel whose scripts run on while it is hidden (a coroutine it starts before closing, the
    // board's table and ClientControl) keeps its object active and shows and hides a child of the
    // same name, which holds its parts.
    static T Panel<T>(string name, Transform parent, bool isRunningHidden = false) where T : PanelControl
    {
        GameObject go = Make(name, parent);
        T panel = go.AddComponent<T>();
        // Builders of running-hidden panels put their parts under panel.panel.transform (see
        // BuildGameboard, BuildWaiting); parts put on the component's own transform would stay
        // visible while such a panel is closed.
        panel.panel = isRunningHidden ? Make(name, go.transform) : go;
        // Every panel starts closed: for a plain panel this deactivates the component's own
        // object, so the parts built on its transform are hidden with it.
        panel.panel.SetActive(false);
        return panel;
    }

    /// <summary>
    /// Yes comes back through the out parameter with no listener. No closes the dialog by
    /// deactivating its root, captured in the lambda, and the dialog itself starts hidden.
    /// </summary>
    static GameObject Confirm(string name, Transform parent, string question, out Button yes)
    {
        GameObject go = Make(name, parent);
        Label("Question", go.transform, question);
        yes = MakeButton("BtnYes", go.transform, "Yes");
        MakeButton("BtnNo", go.transform, "No", () => go.SetActive(false));
        go.SetActive(false);
        return go;
    }

    public static void Build()
    {
        // GameManager goes first: the other objects read GameManager.instance in their Awake.
        GameObject managers = Make("GameManager", null);
        // EventManager and SoundManager sit on the same object as GameManager, and the references
        // are stored straight into its fields.
        GameManager gm = managers.AddComponent<GameManager>();
        gm.eventManager = managers.AddComponent<EventManager>();
        SoundManager sound = gm.soundManager = managers.AddComponent<SoundManager>();
        // Each name must be a public instance field of SoundManager that can hold an AudioSource:
        // GetField returns null for any other name, and SetValue on that null throws. Every sound
        // gets its own child object under GameManager.
        foreach (string field in new[] { "clickSound", "soundDeal", "soundWin", "soundLose", "soundRoundEnd", "timeout", "pass", "suitOrder", "yourTurn" })
            typeof(SoundManager).GetField(field).SetValue(sound, Make(field, managers.transform).AddComponent<AudioSource>());
        gm.rulesPanelHeightVertical = 1920;
        gm.rulesPanelHeightHorizontal = 1080;

        var decks = new List<DeckItem>();
        for (int n = 0; n < 3; n++)
        {
            DeckItem deck = ScriptableObject.CreateInstance<DeckItem>();
            // GetFields lists only public fields, and every one of them is given a Sprite, so a
            // public DeckItem field of another type makes SetValue throw. Names follow deck number
            // and field: n 2 and a field named x give deck2.x.
            foreach (var field in typeof(DeckItem).GetFields()) field.SetValue(deck, Blank("deck" + n + "." + field.Name));
            decks.Add(deck);
        }
        gm.decks = decks.ToArray();
        gm.backs = new Sprite[6];
        for (int i = 0; i < gm.backs.Length; i++) gm.backs[i] = Blank("back" + i);
        gm.backgrounds = new Sprite[4];
        for (int i = 0; i < gm.backgrounds.Length; i++) gm.backgrounds[i] = Blank("background" + i);
        gm.shadow = Blank("shadow");

        GameObject canvas = Make("Canvas", null);
        gm.canvasScaler = canvas.AddComponent<CanvasScaler>();
        gm.desk = Picture("Desk", canvas.transform);
        gm.debugText = Label("DebugText", canvas.transform);

        // The card prefab: the face or back shows on its first child.
        GameObject card = PlayerLoop.MakePrefab(new GameObject("Card"));
        // The root carries an Image and the card script, with Face added after both. The object is
        // kept only as gm.prefabClearCard and is not placed on the board.
        card.AddComponent<Image>();
        card.AddComponent<CardControl>();
        Picture("Face", card.transform);
        gm.prefabClearCard = card;

        // Order matters only where a builder reads what another made. The main menu's Quick,
        // Settings and Statistics buttons reach gm.lobby, gm.settingsPanel and gm.statistics
        // inside lambdas at click time, so those panels may be built later; a method group there
        // would bind to a still-null field and throw during the build.
        BuildGameboard(gm, canvas.transform);
        BuildMainMenu(gm, canvas.transform);
        BuildSettings(gm, canvas.transform);
        BuildStatistics(gm, canvas.transform);
        BuildPlayerName(gm, canvas.transform);
        BuildLobby(gm, canvas.transform);
        BuildWaiting(gm, canvas.transform);

        gm.firstRunPanel = Panel<PanelControl>("FirstRun", canvas.transform);
        Label("Text", gm.firstRunPanel.transform, "Welcome! Play against bots or online.");
        MakeButton("BtnOk", gm.firstRunPanel.transform, "OK", gm.firstRunPanel.Close);

        Make("FPS", canvas.transform).AddComponent<FPSDisplay>();
        Make("Test", null).AddComponent<Test>();
    }

    static void BuildGameboard(GameManager gm, Transform canvas)
    {
        // t is the inner child that opens and closes. The Gameboard component itself sits on the
        // outer object and is also stored as gm.gameboard.
        Gameboard board = gm.gameboard = Panel<Gameboard>("Gameboard", canvas, true);
        Transform t = board.panel.transform;
        board.antiClickPanel = Make("AntiClick", t);
        board.antiClickPanel.SetActive(false);
        board.btnMainMenu = MakeButton("BtnMainMenu", t, "Menu", null, 60, 1240);
        PivotControl pivot = board.btnMainMenu.gameObject.AddComponent<PivotControl>();
        // The vertical pair puts the pivot at the top-left corner (0, 1); the horizontal pair puts
        // it at the middle of the left edge (0, 0.5).
        pivot.verticalX = 0; pivot.verticalY = 1; pivot.horizontalX = 0; pivot.horizontalY = 0.5f;
        board.btnRestart = MakeButton("BtnRestart", t, "Restart", null, 660, 1240);
        board.btnRestart.image.color = Tools.ConvertColor(40, 40, 40, 255);
        // The exit dialog is shared with GameManager as exitConfirmationPanel. Both dialogs hand
        // their Yes buttons straight into Gameboard fields through out, and Confirm gives those
        // buttons no listener.
        board.exitConfirm = gm.exitConfirmationPanel = Confirm("ExitConfirm", t, "Leave the game?", out board.btnMainMenuConfirm);
        board.restartConfirm = Confirm("RestartConfirm", t, "Deal a new game?", out board.btnRestartConfirm);
        board.trumpImage = Picture("Trump", t);
        board.clubs = Blank("clubs");
        board.diamonds = Blank("diamonds");
        board.hearts = Blank("hearts");
        board.spades = Blank("spades");
        board.sword = Blank("sword");
        board.shield = Blank("shield");
        board.nCardsInDeck = Make("NCardsInDeck", t);
        Label("Text", board.nCardsInDeck.transform);
        board.dialogWindow = Make("Dialog", t);
        board.btnDialogFirst = MakeButton("BtnFirst", board.dialogWindow.transform, "");
        board.btnDialogSecond = MakeButton("BtnSecond", board.dialogWindow.transform, "");
        board.dialogWindow.SetActive(false);

        // Take and Bito are built here, before the hands, because BuildHand hands them to
        // HumanControl. Both start not interactable, and each carries a CanvasGroup.
        board.buttonTake = MakeButton("BtnTake", t, "", null, 200, 330);
        board.buttonBito = MakeButton("BtnBito", t, "", null, 520, 330);
        board.buttonTake.gameObject.AddComponent<CanvasGroup>();
        board.buttonBito.gameObject.AddComponent<CanvasGroup>();
        board.buttonTake.interactable = board.buttonBito.interactable = false;

        // Three Stack piles sit at y 900: play at x 80, trump at 110 and discard at 640. Play and
        // discard share rotation (0, 180, 0); the trump pile alone is turned 90 degrees about z.
        gm.playPile = Make("PlayPile", t, 80, 900).AddComponent<Stack>();
        gm.playPile.rotation = new Vector3(0, 180, 0);
        gm.trumpPile = Make("TrumpPile", t, 110, 900).AddComponent<Stack>();
        gm.trumpPile.rotation = new Vector3(0, 0, 90);
        gm.discardPile = Make("DiscardPile", t, 640, 900).AddComponent<Stack>();
        gm.discardPile.rotation = new Vector3(0, 180, 0);

        // The table area: drops between its anchors land on the attack or defence slots.
        GameObject table = Make("AtackSet", t);
        gm.atackSet = table.AddComponent<AtackSet>();
        // The vertical set spans x 0.05–0.95 and y 0.4–0.7. The horizontal set is narrower in x
        // (0.15–0.85) and taller in y (0.35–0.75).
        AnchorControl anchors = table.AddComponent<AnchorControl>();
        anchors.verticalMinX = 0.05f; anchors.verticalMaxX = 0.95f; anchors.verticalMinY = 0.4f; anchors.verticalMaxY = 0.7f;
        anchors.horizontalMinX = 0.15f; anchors.horizontalMaxX = 0.85f; anchors.horizontalMinY = 0.35f; anchors.horizontalMaxY = 0.75f;
        gm.defSet = Make("DefSet", t).AddComponent<DefSet>();
        // DefSet.Add reads atackSet.cardControls[nextAddress] to copy that card's anchors and
        // pivot, so this link has to be set before any defence card is added.
        gm.defSet.atackSet = gm.atackSet;

        // One (x, y) per seat inside the board: seat 0 lowest at (360, 120), 1 at (90, 700), 2
        // highest at (360, 1130) and 3 at (630, 700).
        float[][] seats = { new float[] { 360, 120 }, new float[] { 90, 700 }, new float[] { 360, 1130 }, new float[] { 630, 700 } };
        gm.hands = new Hand[4];
        // Four hands are built whatever the nPlayers setting holds; index 0 becomes the human in
        // BuildHand.
        for (int i = 0; i < 4; i++) gm.hands[i] = BuildHand(i, t, seats[i][0], seats[i][1], board);

        gm.statusLine = Make("StatusLine", t, 360, 420).AddComponent<StatusLine>();
        gm.statusLine.gameObject.AddComponent<CanvasGroup>().alpha = 0;
        // The pivot sits on the edge that PositionControl pins: the bottom in portrait, the top in
        // landscape.
        pivot = gm.statusLine.gameObject.AddComponent<PivotControl>();
        pivot.verticalX = 0.5f; pivot.verticalY = 0; pivot.horizontalX = 0.5f; pivot.horizontalY = 1;
        PositionControl position = gm.statusLine.gameObject.AddComponent<PositionControl>();
        // The portrait offset (400) and the landscape offset (-300) go with the two pivots above,
        // and a single height of 60 is given.
        position.portraitOffsetMinY = 400; position.landscapeOffsetMaxY = -300; position.height = 60;
        Label("Text", gm.statusLine.transform);

        GameObject end = Make("MsgEndGame", t);
        MessageEndGame msg = gm.msgEndGame = end.AddComponent<MessageEndGame>();
        // The end-game message starts both at alpha 0 and inactive, and its cup gets its own blank
        // sprite.
        end.AddComponent<CanvasGroup>().alpha = 0;
        msg.imageCup = Picture("Cup", end.transform, Blank("cup")).gameObject;
        msg.text = Label("Text", end.transform);
        msg.btnWatchMatch = MakeButton("BtnWatch", end.transform, "Watch");
        msg.btnNext = MakeButton("BtnNext", end.transform, "Next");
        msg.btnMainMenu = MakeButton("BtnMainMenu", end.transform, "Main menu");
        end.SetActive(false);
    }

    static Hand BuildHand(int n, Transform parent, float x, float y, Gameboard board)
    {
        GameObject go = Make("Hand" + n, parent, x, y);
        Hand hand = go.AddComponent<Hand>();
        // Seat 0 is the human: radius 700 with yCircle -650 instead of 300 and -300, and
        // deltaAngle 15 instead of 20. Every hand starts from baseAngle 90.
        hand.isHuman = n == 0;
        hand.radius = n == 0 ? 700 : 300;
        hand.yCircle = n == 0 ? -650 : -300;
        hand.baseAngle = 90;
        hand.deltaAngle = n == 0 ? 15 : 20;
        AnchorControl anchors = go.AddComponent<AnchorControl>();
        anchors.isHand = true;

        // Opponents keep their cards under child 0, the player under child 2.
        GameObject cards = Make("Cards", go.transform);
        // The seat sits 90 below the hand for the human and 90 above for the others; the bubble is
        // always 150 above.
        GameObject seat = Make("Seat", go.transform, 0, n == 0 ? -90 : 90);
        GameObject bubble = Make("Bubble", go.transform, 0, 150);
        // The children are created as Cards, Seat, Bubble. For the human, Seat moves to index 0
        // and Cards to the end, giving Seat, Bubble, Cards.
        if (n == 0) { seat.transform.SetAsFirstSibling(); cards.transform.SetAsLastSibling(); }

        seat.AddComponent<Image>();
        // Frame holds the seat's labels and pictures in this order: Name, Semafor, QueueState,
        // State, Score.
        GameObject frame = Make("Frame", seat.transform);
        frame.AddComponent<Image>();
        Label("Name", frame.transform);
        Picture("Semafor", frame.transform);
        Picture("QueueState", frame.transform);
        Label("State", frame.transform);
        Label("Score", frame.transform);
        hand.seat = seat;
        bubble.AddComponent<CanvasGroup>();
        Label("Text", bubble.transform);
        hand.bubbleScore = bubble;

        if (n == 0)
        {
            // Only the human's control gets the board's Take and Bito buttons; the other three
            // hands get a Bot.
            HumanControl human = go.AddComponent<HumanControl>();
            human.buttonTake = board.buttonTake;
            human.buttonBito = board.buttonBito;
        }
        else
        {
            go.AddComponent<Bot>();
        }
        return hand;
    }

    static void BuildMainMenu(GameManager gm, Transform canvas)
    {
        PanelMainMenu menu = gm.mainMenuPanel = Panel<PanelMainMenu>("MainMenu", canvas);
        Transform t = menu.transform;
        var buttons = new List<Button>
        {
            MakeButton("BtnPlay", t, "Play", gm.PlaySingle),
            MakeButton("BtnQuickGame", t, "Quick online game", () => gm.lobby.OpenAndJoinDefault()),
            MakeButton("BtnMultiplayer", t, "Multiplayer", menu.OnMultiplayerClick),
            MakeButton("BtnSettings", t, "Settings", () => gm.settingsPanel.Open()),
            MakeButton("BtnStatistics", t, "Statistics", () => gm.statistics.Open()),
        };
        // The report panel is a sibling of the menu under the canvas. It is made here because its
        // Open is passed below as a method group, which needs the instance to exist at that
        // moment.
        ReportPanel report = Panel<ReportPanel>("Report", canvas);
        buttons.Add(MakeButton("BtnReport", t, "Report an error", report.Open));
        // Every menu button gets a ClickSound, the report button included, since it was added to
        // the list on the line before.
        foreach (Button button in buttons) button.gameObject.AddComponent<ClickSound>();
        Label("Version", t).gameObject.AddComponent<Version>();

        report.inputField = Input("Text", report.transform);
        report.emailInputField = Input("Email", report.transform);
        report.btnSend = MakeButton("BtnSend", report.transform, "Send");
        MakeButton("BtnBack", report.transform, "Back", report.Close);
        // The send-result box is a plain object under the canvas, neither a panel nor a child of
        // the report. It starts hidden, and its OK only deactivates it.
        report.sendResultPanel = Make("ReportResult", canvas);
        report.sendResultText = Label("Text", report.sendResultPanel.transform);
        MakeButton("BtnOk", report.sendResultPanel.transform, "OK", () => report.sendResultPanel.SetActive(false));
        report.sendResultPanel.SetActive(false);
    }

    static void BuildSettings(GameManager gm, Transform canvas)
    {
        PanelSettings settings = gm.settingsPanel = Panel<PanelSettings>("Settings", canvas);
        // RuleControl sits on the settings object and is given two of the rows built below.
        RuleControl ruleControl = settings.gameObject.AddComponent<RuleControl>();
        Transform t = settings.transform;
        settings.btnSettings = MakeButton("TabSettings", t, "Settings");
        settings.btnMainRules = MakeButton("TabMainRules", t, "Rules");
        settings.btnSpecialCards = MakeButton("TabSpecialCards", t, "Special cards");
        settings.btnSpecialRules = MakeButton("TabSpecialRules", t, "Special rules");
        settings.btnScoringRules = MakeButton("TabScoring", t, "Scoring");
        foreach (Button tab in new[] { settings.btnSettings, settings.btnMainRules, settings.btnSpecialCards, settings.btnSpecialRules, settings.btnScoringRules })
            tab.image.color = Tools.ConvertColor(200, 200, 200, 255);
        settings.btnOk = MakeButton("BtnOk", t, "OK");

        // Each tab call returns its scroll content, where the rows go, while the out field keeps
        // the tab's outer object. Only PnlSettings is left active, and PnlSpecialCards and
        // PnlSpecialRules get no rows here.
        Transform device = Tab(settings, "PnlSettings", out settings.pnlSettings);
        Transform main = Tab(settings, "PnlMainRules", out settings.pnlMainRules);
        Tab(settings, "PnlSpecialCards", out settings.pnlSpecialCards);
        Tab(settings, "PnlSpecialRules", out settings.pnlSpecialRules);
        Transform scoring = Tab(settings, "PnlScoring", out settings.pnlScoringRules);
        settings.pnlMainRules.SetActive(false);
        settings.pnlSpecialCards.SetActive(false);
        settings.pnlSpecialRules.SetActive(false);
        settings.pnlScoringRules.SetActive(false);

        // In the device tab the toggles default to false except isAutoDefenceConfirm, and the
        // sound switch runs from 0 to 5, starting at 2.
        RuleToggleRow(device, Key.isLandscape);
        Switch<RuleSwitch>(device, Key.sound, 0, 5, 2);
        RuleToggleRow(device, Key.powerSaving);
        Dropdown(device, Key.animationSpeed, 2, 1);
        Dropdown(device, Key.difficulty, 1, 0);
        Dropdown(device, Key.sort, 8, 3);
        RuleToggleRow(device, Key.isAutoTurn);
        RuleToggleRow(device, Key.isAutoDefenceConfirm, true);
        foreach (string name in new[] { Key.playerName, Key.botName1, Key.botName2, Key.botName3 }) InputRow(device, name, "");
        // The deck, back and background switches use Pref keys rather than Key ones, and are
        // RuleSwitch subclasses that may take a preview image.
        Switch<RuleSwitchDeck>(device, Pref.deck, 0, 0, 0);
        Switch<RuleSwitchBack>(device, Pref.back, 0, 0, 4);
        Switch<RuleSwitchBackground>(device, Pref.background, 0, 0, 3);

        Dropdown(main, Key.nPlayers, 2, 2);
        Dropdown(main, Key.deckSize, 3, 0);
        RuleToggleRow(main, Key.isTransfer);
        // The two rows stored on RuleControl are the returned row objects, not the RuleToggle or
        // RuleDropdown components on them.
        ruleControl.ruleFirstTurnNotTransfer = RuleToggleRow(main, Key.firstTurnNotTransfer);
        RuleToggleRow(main, Key.izPodDuraka);
        RuleToggleRow(main, Key.attackOnlyNeighbors);
        RuleToggleRow(main, Key.isSpadesBySpades);
        ruleControl.ruleIfTrumpIsSpade = Dropdown(main, Key.ifTrumpIsSpade, 1, 0);
        RuleToggleRow(main, Key.isTrumpDiamonds);
        RuleToggleRow(main, Key.reshuffleSameSuit);
        RuleToggleRow(main, Key.firstDefendFiveCards);
        RuleToggleRow(main, Key.maxAtackSix);
        RuleToggleRow(main, Key.noAtackIfPlayerTake);
        RuleToggleRow(main, Key.equallyEndDistribution);
        InputRow(scoring, Key.finalScore, "1");
    }

    static Transform Tab(PanelSettings settings, string name, out GameObject panel)
    {
        // The panel out value is the tab's outer object with the ScrollRect. The method returns
        // the Content child set as scroll.content, where the rows are added.
        panel = Make(name, settings.transform);
        ScrollRect scroll = panel.AddComponent<ScrollRect>();
        scroll.content = (RectTransform)Make("Content", panel.transform).transform;
        return scroll.content;
    }

    static GameObject Row(Transform parent, string rule, int verticalStrings = 2)
    {
        GameObject row = Make(rule, parent);
        HeightControl height = row.AddComponent<HeightControl>();
        // The default is 2 vertical lines and 1 horizontal; Switch rows pass 3. Description is the
        // row's first child.
        height.nVerticalStrings = verticalStrings;
        height.nHorizontalStrings = 1;
        Label("Description", row.transform);
        return row;
    }

    static GameObject RuleToggleRow(Transform parent, string rule, bool defaultValue = false)
    {
        GameObject row = Row(parent, rule);
        RuleToggle toggle = row.AddComponent<RuleToggle>();
        toggle.rule = rule;
        toggle.defaultValue = defaultValue;
        Make("Toggle", row.transform).AddComponent<Toggle>();
        return row;
    }

    static GameObject Dropdown(Transform parent, string rule, int maxValue, int defaultValue)
    {
        GameObject row = Row(parent, rule);
        RuleDropdown dropdown = row.AddComponent<RuleDropdown>();
        dropdown.rule = rule;
        dropdown.maxValue = maxValue;
        dropdown.defaultValue = defaultValue;
        Dropdown control = Make("Dropdown", row.transform).AddComponent<Dropdown>();
        control.template = (RectTransform)Make("Template", control.transform).transform;
        control.template.gameObject.SetActive(false);
        return row;
    }

    static void InputRow(Transform parent, string rule, string defaultValue)
    {
        GameObject row = Row(parent, rule);
        RuleInputField field = row.AddComponent<RuleInputField>();
        field.rule = rule;
        field.defaultValue = defaultValue;
        Input("InputField", row.transform);
    }

    static void Switch<T>(Transform parent, string name, int minValue, int maxValue, int defaultValue) where T : RuleSwitch
    {
        GameObject row = Row(parent, name, 3);
        T ruleSwitch = row.AddComponent<T>();
        ruleSwitch.minValue = minValue;
        ruleSwitch.maxValue = maxValue;
        ruleSwitch.defaultValue = defaultValue;
        // At this point the only Text under the row is the Description made by Row. Value and the
        // button captions are added after it, so this line has to stay before them.
        ruleSwitch.textDescription = row.GetComponentInChildren<Text>(true);
        ruleSwitch.textValue = Label("Value", row.transform);
        Image preview = Picture("Preview", row.transform);
        // Only switch types with a public field named image get the preview. For the others
        // GetField returns null and ?. skips the call, though the Preview object is still made.
        typeof(T).GetField("image")?.SetValue(ruleSwitch, preview);
        // The arrow buttons call DecreaseValue and IncreaseValue bound to this switch instance.
        MakeButton("RuleLeftButton", row.transform, "<", ruleSwitch.DecreaseValue);
        MakeButton("RuleRightButton", row.transform, ">", ruleSwitch.IncreaseValue);
    }

    static void BuildStatistics(GameManager gm, Transform canvas)
    {
        PanelStatistics statistics = gm.statistics = Panel<PanelStatistics>("Statistics", canvas);
        statistics.singleStats = StatRows(statistics.transform, "Single");
        statistics.multiStats = StatRows(statistics.transform, "Multi");
        MakeButton("BtnReset", statistics.transform, "Reset", statistics.Reset);
        MakeButton("BtnBack", statistics.transform, "Back", statistics.Close);
    }

    static GameObject[] StatRows(Transform parent, string mode)
    {
        var rows = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // Row i covers i + 2 players: mode Multi with i 1 gives the object Multi3 and the
            // label "Multi, 3 players".
            rows[i] = Make(mode + (i + 2), parent);
            Label("Players", rows[i].transform, mode + ", " + (i + 2) + " players");
            Label("Wins", rows[i].transform);
            Label("Games", rows[i].transform);
            Label("Percent", rows[i].transform);
        }
        return rows;
    }

    static void BuildPlayerName(GameManager gm, Transform canvas)
    {
        PanelPlayerName name = gm.playerNamePanel = Panel<PanelPlayerName>("PlayerName", canvas);
        name.inputField = Input("Name", name.transform);
        name.msg = Label("Message", name.transform);
        name.btnOK = MakeButton("BtnOk", name.transform, "OK");
        name.btnCancel = MakeButton("BtnCancel", name.transform, "Cancel");
    }

    static void BuildLobby(GameManager gm, Transform canvas)
    {
        // The Lobby is a plain panel, so its parts go on its own transform and closing the panel
        // hides them all.
        Lobby lobby = gm.lobby = Panel<Lobby>("Lobby", canvas);
        Transform t = lobby.transform;
        lobby.btnCreate = MakeButton("BtnCreate", t, "Create a table");
        lobby.btnClose = MakeButton("BtnClose", t, "Back");
        lobby.btnSettings = MakeButton("BtnRules", t, "Rules");
        lobby.toggleShowPrivate = Make("ShowPrivate", t).AddComponent<Toggle>();
        Label("Text", lobby.toggleShowPrivate.transform, "Show private tables");
        lobby.tablesPanel = Make("Tables", t).transform;
        lobby.lobbyFirstRun = Make("LobbyHint", t);
        Label("Text", lobby.lobbyFirstRun.transform, "Join a table or create your own");
        MakeButton("BtnOk", lobby.lobbyFirstRun.transform, "OK", () => lobby.lobbyFirstRun.SetActive(false));
        lobby.lobbyFirstRun.SetActive(false);
        lobby.roomControls = new List<RoomControl>();

        // A row of the room list: name, players, differing rules, lock.
        GameObject room = PlayerLoop.MakePrefab(new GameObject("Room"));
        // The prefab is stored as listedTablePrefab and is not placed. Its Button sits on the Row
        // child, and the lock picture starts at alpha 0.
        room.AddComponent<RoomControl>();
        GameObject row = Make("Row", room.transform);
        row.AddComponent<Button>();
        Label("Name", row.transform);
        Label("Players", row.transform);
        Label("Differences", row.transform);
        Picture("Lock", row.transform, Blank("lock")).gameObject.AddComponent<CanvasGroup>().alpha = 0;
        lobby.listedTablePrefab = room;

        // CreateRoom runs hidden, so its fields go under create.panel. It is a sibling under the
        // canvas, reached through lobby.createRoomControl rather than gm.
        CreateRoomControl create = lobby.createRoomControl = Panel<CreateRoomControl>("CreateRoom", canvas, true);
        create.tableName = Input("TableName", create.panel.transform);
        create.password = Input("Password", create.panel.transform);
        create.btnChangeRules = MakeButton("BtnRules", create.panel.transform, "Rules");
        create.btnStartGame = MakeButton("BtnStart", create.panel.transform, "Create");
        create.btnCancelStartGame = MakeButton("BtnCancel", create.panel.transform, "Cancel");

        // JoinRoom is a plain panel held by GameManager. The password label and the wrong-password
        // text are stored as GameObjects, not as Text.
        JoinRoomControl join = gm.joinRoomControl = Panel<JoinRoomControl>("JoinRoom", canvas);
        join.headMessage = Label("Head", join.transform);
        join.differenceMessage = Label("Differences", join.transform);
        join.passwordDescription = Label("PasswordLabel", join.transform, "Password:").gameObject;
        join.input = Input("Password", join.transform);
        join.wrongPassword = Label("WrongPassword", join.transform, "Wrong password").gameObject;
        join.btnOk = MakeButton("BtnOk", join.transform, "Join");
        join.btnCancel = MakeButton("BtnCancel", join.transform, "Cancel");
    }

    static void BuildWaiting(GameManager gm, Transform canvas)
    {
        // Waiting runs hidden, so its parts go under waiting.panel. btnFirst starts inactive with
        // an empty caption, while Cancel stays visible.
        PanelWaiting waiting = gm.waitingPanel = Panel<PanelWaiting>("Waiting", canvas, true);
        waiting.text = Label("Text", waiting.panel.transform);
        waiting.btnFirst = MakeButton("BtnFirst", waiting.panel.transform, "");
        waiting.btnFirst.gameObject.SetActive(false);
        waiting.btnCancel = MakeButton("BtnCancel", waiting.panel.transform, "Cancel");
    }
}
