using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Класс отвечает за обработку всей логики игры.
// Его работа начинается с запуска игры и заканчивается при ее выходе.
public class GameManager : MonoBehaviour
{
    // Ссылка на само себя.
    public static GameManager instance;
    // Свойства класса.
    [Header("Parameters")]
    // Вертикальное положение ориентации экрана.
    public int rulesPanelHeightVertical; // Правила. 1920
    // Горизонтально.
    public int rulesPanelHeightHorizontal;// 1080

    // Ссылки на основные компоненты игры.
    [Header("Managers")]
    public SoundManager soundManager;
    public EventManager eventManager;
    public LocalizationManager localizationManager;
    public AnalyticsManager analyticsManager;
    public AdMobManager adMobManager;

    // Ссылки на объекты сцен.
    [Header("Links")]
    // Элементы колод.
    public DeckItem[] decks; // DeckItem - это класс с описаним ссылок на спрайты компоненты.
    // Рубашки.
    public Sprite[] backs;
    // Задник стола.
    public Sprite[] backgrounds;
    public Sprite shadow;
    public GameObject prefabClearCard;
    // Задний фон стола.
    public Image desk;
    public Text debugText;
    public CanvasScaler canvasScaler;

    // Ссылки на панели.
    [Header("Panels")]
    public Gameboard gameboard;
    public PanelMainMenu mainMenuPanel;
    public PanelWaiting waitingPanel;
    public PanelSettings settingsPanel;
    public Lobby lobby;
    public GameObject exitConfirmationPanel;
    public PanelPlayerName playerNamePanel;
    public PanelStatistics statistics;
    public JoinRoomControl joinRoomControl;
    public PanelControl firstRunPanel;

    // Ссылки на объекты, непосредственно участующие в игре.
    [Header("GameBoard")]
    // Компоненты игроков: как люди, так и боты на сцене.
    public Hand[] hands;
    public Stack playPile;
    public Stack discardPile;
    public Stack trumpPile;
    public AtackSet atackSet;
    public DefSet defSet;
    // Сообщение об окончании игры.
    public MessageEndGame msgEndGame;
    public StatusLine statusLine;
    public RuleControl ruleControl;

    // Свойства класса.
    [Header("Properties")]
    // Ориентация экрана: горизонтальная или нет.
    // Landscape - ландшафтный.
    public bool isLandscapeOrientation;
    // Список всех открытых панелей.
    // Первая в составе - активная.
    public List<PanelControl> activePanels = new List<PanelControl>();
    // Вспомогательная переменная для метода Wait (в конце скрипта).
    bool isTime;
    // Здесь хранятся Table компонент.
    public Table table;
    // Здесь хранятся BoardBroker компонент.
    public BoardBroker boardBroker;
    // Здесь хранятся GameEngine компонент.
    public GameEngine gameEngine; // для тестов
    // Здесь хранится значение того, одиночная ли игра.
    public bool isSingle;

    /*
     * Проверяет существование экземпляра gm.
     * Сохраняет все и дальше продолжает работу.
     */
    void Awake()
    {
        // Сохраняет текущий класс.
        if (instance == null)
        {
            // The first instance becomes the singleton, and later copies are destroyed.
            instance = this;
        }
        // Проверка на дубли?
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        // Переносит класс между сценами.
        DontDestroyOnLoad(gameObject);
        // Sound settings are refreshed here and again in Start.
        soundManager.RefreshSettings();
        // Скрипт для работы с переводом. Берет данные о выбранного языке в playerPrefence.
        localizationManager = new LocalizationManager();
        localizationManager.Load();
        // Не дает экрану гаснуть.
        Screen.sleepTimeout = -1;
        // VSync is turned off so that targetFrameRate takes effect.
        QualitySettings.vSyncCount = 0;
        // Частота кадров по умолчанию.
        Application.targetFrameRate = Const.defaultFramerate;
        // Загрузка из настроек ориентации, горизонт или нет.
        if (!PlayerPrefs.HasKey(Key.isLandscape))
            Tools.SetBoolPlayerPref(Key.isLandscape, false);
        isLandscapeOrientation = Tools.GetBoolPlayerPref(Key.isLandscape);
        ruleControl = settingsPanel.GetComponent<RuleControl>();
    }

    /*
     * Открывает главное меню.
     * Инициализирует контроллер правил.
     * Устанавливает спрайт картинки заднего фона.
     * Выравнивает под сторону экрана карты ландшафтная или портреная.
     * Создает объект для работы с аналитикой.
     * Создает объект для работы с AdMob.
     * Инициализирует класс работы с этим AdMob.
     */
    void Start()
    {
        OpenMainMenu();
        // В этом компоненте настройки правил.
        ruleControl.Initialize();
        // Выбранный задний фон.
        desk.sprite = backgrounds[PlayerPrefs.GetInt(Pref.background)];
        // Снова.
        soundManager.RefreshSettings();
        // Ориентация экрана.
        ChangeOrientation();
        // Скрипт для работы с аналитикой.
        analyticsManager = new AnalyticsManager();
        // Скрипт для работы с AdMod.
        adMobManager = new AdMobManager();
        // Инициализация AdMob.
        adMobManager.Initialize();
    }

    // Обработка нажатия кнопки "Назад".
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) // Exit from game
        {
            // Если ожидающая панель активна.
            if (waitingPanel.panel&&  waitingPanel.panel.activeSelf)
            {
                waitingPanel.EscapePressed();
                return;
            }
            // Если нажатых панелей много.
            if (activePanels.Count > 1)
            {
                activePanels[0].EscapePressed();
                return;
            }
            // activePanels is assumed to be non-empty here, since an empty list would throw on
            // index 0.
            if (activePanels[0] == mainMenuPanel)
            {
                Application.Quit();
                return;
            }
            if (activePanels[0] == gameboard)
            {
                // On the board, Back first closes an open exit confirmation, then leaves through
                // the end-game message, and otherwise asks for confirmation.
                if (exitConfirmationPanel.activeSelf)
                {
                    exitConfirmationPanel.SetActive(false);
                }
                else if (msgEndGame.isActive)
                {
                    msgEndGame.OnMainMenuClick();
                }
                else
                    exitConfirmationPanel.SetActive(true);
                return;
            }
        }
    }

    /*
     * Закрывает все активные панели с умощью метода закрытия.
     * Открывает главное меню.
     */
    public void OpenMainMenu()
    {
        ClearActivePanels();
        // Clearing runs as a coroutine, so the menu opens before the components are actually
        // destroyed.
        StartCoroutine(ClearTable());
        mainMenuPanel.Open();
    }

    /*
     * Точно так же закрывает все активные панели.
     * Открывает игровое поле (панель).
     * Комментарии аналогичны предыдущему методу.
     */
    public void OpenGameboard() 
    {
        ClearActivePanels();
        gameboard.Open();
    }

    /*
     * Непосредственно закрывает все активные панели.
     */
    void ClearActivePanels()
    {
        while (activePanels.Count > 0)
        {
            // Close is expected to remove the panel through SetPanelTree, otherwise this loop
            // never ends.
            activePanels[0].Close();
        }
    }

    /*
     * Управляет списком активных панелей.
     * Панели, открытые первыми, закрываются в последнюю очередь.
     */
    public void SetPanelTree(bool isAdd, PanelControl panel)
    {
        // Добавление панелей.
        if (isAdd)
        {
            // Если есть активные панели.
            if (activePanels.Count > 0)
            {
                // Only the top panel stays active, and the previous one is deactivated before the
                // new one is placed at index 0.
                activePanels[0].Deactivate();
            }
            // добавляет панель в начало списка.
            activePanels.Insert(0, panel);
            panel.Activate();
        }
        // Удаление панелей.
        else
        {
            // Если в настройках изменена ориентация, она применяется.
            if (panel == settingsPanel && Tools.GetBoolPlayerPref(Key.isLandscape) != isLandscapeOrientation)
            {
                // The orientation chosen in settings is applied only when the settings panel
                // closes.
                ChangeOrientation();
            }
            // Удаляет последнюю панель.
            activePanels.RemoveAt(0);
            // Активирует предыдущую панель.
            if (activePanels.Count > 0)
            {
                activePanels[0].Activate();
            }
        }
    }

    /*
     * Стартует новую одиночную игру.
     */
    public IEnumerator PlayNewSingle()
    {
        // Deleting the save makes PlaySingle deal a new game instead of loading.
        PlayerPrefs.DeleteKey(Key.save);
        yield return StartCoroutine(ClearTable());
        PlaySingle();
    }

    /*
     * Стартует одиночную игру.
     * Если есть сохранение, то загружает сохранение.
     * Если же нет, то раздает карты игрокам.
     */
    public void PlaySingle()
    {
        Debug.Log("PlaySingle");
        isSingle = true;
        // The save flag is read before the components are created, because loading depends on it.
        bool isSave = PlayerPrefs.HasKey(Key.save);
        SetTableComponents();
        // GameEngine is added only for single play, and online play runs without it.
        gameEngine = gameboard.gameObject.AddComponent<GameEngine>();
        OpenGameboard();
        // Если есть сохранение, загружает.
        if (isSave)
        {
            boardBroker.LoadSingleGame();
        }
        // Если же нет, то раздает карты игрокам.
        else
        {
            table.PrepareHands();
        }
    }

    /*
     * Стартует сетевую игру.
     */
    public void PlayOnline()
    {
        Debug.Log("PlayOnline");
        isSingle = false;
        SetTableComponents();
        boardBroker.SetMultiplayer();
        OpenGameboard();
    }

    /*
     * Устанавливает компоненты таблицы.
     */
    void SetTableComponents()
    {
        table = gameboard.gameObject.AddComponent<Table>();
        boardBroker = gameboard.gameObject.AddComponent<BoardBroker>();
    }

    /*
     * Очищает компоненты на столике или просто смена игровой сессии/раунда и т.д.
     */
    public IEnumerator ClearTable()
    {
        Debug.Log("Cleartable");
        if (gameEngine != null)
            Destroy(gameEngine);
        if (boardBroker != null)
        {
            boardBroker.StopAllCoroutines();
            Destroy(table);
            Destroy(boardBroker);
        }

        // Destroy takes effect at the end of the frame, so this waits until the destroyed
        // components compare equal to null.
        while (boardBroker != null || table != null || gameEngine != null)
        {
            yield return null;
        }
    }

    // Применяет ориентацию экрана.
    void ChangeOrientation()
    {
        isLandscapeOrientation = Tools.GetBoolPlayerPref(Key.isLandscape);
        // Устанавливает ориентацию экрана, горизонтальную или вертикальную.
        if (!isLandscapeOrientation)
        {
            Screen.orientation = ScreenOrientation.Portrait;
            // Опорное разрешение интерфейса.
            canvasScaler.referenceResolution = new Vector2(720, 1280);
        }
        else
        {
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            // Аналогично.
            canvasScaler.referenceResolution = new Vector2(1280, 720);
        }
        eventManager.OrientationChanged();
    }

    /*
     * Показывает панель выхода.
     */
    public void PressMainMenuButton()
    {
        exitConfirmationPanel.SetActive(true);
    }

    /*
     * Специальный вспомогательный метод для WaitFor (в конце скрипта).
     */
    public bool Wait(float seconds)
    {
        isTime = false;
        StartCoroutine(WaitFor(seconds));
        // This busy loop blocks the main thread, and the coroutine that sets isTime also needs
        // that thread, so the loop ends on the clock.
        System.DateTime end = System.DateTime.Now.AddSeconds(seconds);
        do
        {

        } 
        while (!isTime && System.DateTime.Now < end);
        return true;
    }

    /*
    * Cпециальный вспомогательный метод для Wait.
    */
    IEnumerator WaitFor(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        isTime = true;
    }
}
