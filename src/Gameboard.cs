using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


// Класс для работы с панелью игрового поля.
public class Gameboard : PanelControl
{

    // Ссылки на объекты и компоненты панели.
    [Header("Links")]
	public GameObject antiClickPanel;
    public Button btnMainMenu;
	public GameObject exitConfirm;
	public Button btnMainMenuConfirm;
	public Button btnRestart;
	public GameObject restartConfirm;
	public Button btnRestartConfirm;
	public Button buttonTake;
	public Button buttonBito;
    public Image trumpImage;
    public Sprite clubs;
    public Sprite diamonds;
    public Sprite hearts;
    public Sprite spades;
    public GameObject dialogWindow;
    public Button btnDialogFirst;
    public Button btnDialogSecond;
    public GameObject nCardsInDeck;
    // Это список всех карт в игре.
    public List<CardControl> cardControlList = new List<CardControl>();
    // Лист со ссылками на спрайты.
    [Header("Recources")]
    public Sprite sword;
    public Sprite shield;

    // Свойства класса панели игрового поля.
    [Header("Properties")]
    // 0 для диалогового окна при переводе и 1 для диалогового окна при перемешивании
    int dialogType;
    // Карта игрока, по которой он кликнул при переводе.
    CardControl transferOrDefendCardControl;
    Table table;
    // Цвета кнопок для экономного и обычного режимов.
    Color btnColorSD;
    Color btnColorHD;


    /*
     * Инициализация панели.
     * Инициализируются все ссылки и подписывается на слушанье этой панели все кнопки.
     */
    public override void Initialize()
    {
        base.Initialize();
        btnMainMenu.onClick.AddListener(OnMainMenuClick);
        btnMainMenuConfirm.onClick.AddListener(OnMainMenuConfirm);
        btnRestart.onClick.AddListener(OnRestartClick);
        btnRestartConfirm.onClick.AddListener(OnRestartConfirm);
        btnDialogFirst.onClick.AddListener(SelectFirstDialogOption);
        btnDialogSecond.onClick.AddListener(SelectSecondDialogOption);

        // Сохраняет цвет кнопки.
        btnColorHD = btnMainMenu.gameObject.GetComponent<Image>().color;
        btnColorSD = btnRestart.gameObject.GetComponent<Image>().color;

        // Применяет текущий режим производительности.
        OnPerfomanceChanged();
        // Подписывается на событие (изменение настроек).
        gm.eventManager.perfomanceChanged.AddListener(OnPerfomanceChanged);
    }

    /*
     * Переназначили.
     * Переопределяет фрейм рейт в зависимости от настроек.
     * Показывает/ прячет кнопку перезапуска.
     * Открывает панель.
     * Устанавливает активную панель.
     */
    public override void Activate()
    {
        // Инициализация.
        if (!isInitialized)
            Initialize();
        // Обновит фреймрейт.
        PerfomanceManager.UpdateFramerate();
        // Если игра одиночная.
        if (gm.isSingle)
            btnRestart.gameObject.SetActive(true);
        else
            btnRestart.gameObject.SetActive(false);
        // Делает панель активной.
        panel.SetActive(true);
        // Если по сути нет открытых панелей.
        if (GameManager.instance.activePanels.Count == 0)
            GameManager.instance.SetPanelTree(true, this);
    }

    /*
     * Деактивирует панели.
     * Делает не видимым диалоговое окно.
     */
    public override void Deactivate()
    {
        // Deactivate can run before Activate, so initialization is guarded here as well.
        if (!isInitialized)
            Initialize();
        // Устанавливаем фреймрейт по дефолту.
        Application.targetFrameRate = Const.defaultFramerate;
        // Диалоговое окно с первым диалогом отключается.
        dialogWindow.SetActive(false);
        panel.SetActive(false);
        // Отключается панель анти-клика.
        antiClickPanel.SetActive(false);
    }

    // Кнопка "Главное меню". Сообщение или закрытие.
    void OnMainMenuClick()
    {
        exitConfirm.SetActive(true);
    }

    /*
     * Кнопка подтверждения закрытия панели.
     * Если игра одиночная, то просто закрывает и открывает главное меню.
     * В противном случае вызывается метод отправки серверу о том, что игрок ушел.
     */
    void OnMainMenuConfirm()
    {
        Debug.Log("OnMainMenuConfirm");
        exitConfirm.SetActive(false);
        if (!gm.isSingle)
        {
            // Online games tell the server the player left before returning to the menu.
            StartCoroutine(GetComponent<ClientControl>().Leave());
        }
        
        GameManager.instance.OpenMainMenu();
    }

    // Кнопка "Перезапуск". Открывает сообщение.
    void OnRestartClick()
    {
        restartConfirm.SetActive(true);
    }

    // Отменяет предыдущую сессию и запускает новую.
    void OnRestartConfirm()
    {
        restartConfirm.SetActive(false);
        // PlayNewSingle deletes the save and waits for the table to clear before dealing.
        StartCoroutine(gm.PlayNewSingle());
    }

    /*
     * Отображает козырную масть.
     * В центре стола.
     */
    public void ShowSuit(string suit)
    {
        
        trumpImage.color = Color.white;
        if (suit == "C")
        {
            trumpImage.overrideSprite = clubs;
        }
        else if (suit == "D")
        {
            trumpImage.overrideSprite = diamonds;
        }
        else if (suit == "H")
        {
            trumpImage.overrideSprite = hearts;
        }
        else if (suit == "S")
        {
            trumpImage.overrideSprite = spades;
        }
        else
        {
            // An unknown suit code hides the trump image by making it transparent.
            trumpImage.color = Color.clear;
        }
    }

    /*
     * Открывает диалог выбора: перевести или отбиться.
     */
    public void ShowTransferOrDefend(CardControl cardControl)
    {
        dialogType = 0;
        // Карта, которой игрок ходит.
        transferOrDefendCardControl = cardControl;
        // Открывает диалоговое окно, первая кнопка - перевод.
        btnDialogFirst.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_transfer");
        // Вторая - отбиться.
        btnDialogSecond.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_defend");
        dialogWindow.SetActive(true);
    }

    /*
     * Открывает второй диалог. Перемешивание.
     */
    public void ShowReshuffleDialog(Table _table)
    {
        dialogType = 1;
        table = _table;
        btnDialogFirst.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_reshuffle");
        btnDialogSecond.GetComponentInChildren<Text>().text = gm.localizationManager.GetLocalizedValue("gb_keep");
        dialogWindow.SetActive(true);
    }

    /*
     * Выбирает первый вариант из двух диалогов.
     */
    void SelectFirstDialogOption()
    {
        // Закрывает диалоговое окно.
        CloseDialogWindow();
        // Перевод.
        if (dialogType == 0)
        {
            // Передает выбор карте.
            transferOrDefendCardControl.ChoiceResult(true);
        }
        // Перемешивание.
        else if (dialogType == 1)
        {
            // Запускает у игрока ход перемешивания.
            table.PlayerDemandReshuflle();
        }
    }

    /*
     * Выбирает второй вариант.
     * Действует только в диалоге "Перевод" -> "Отбиться".
     */
    void SelectSecondDialogOption() // Или покрыть или отменить
    {
        // Закрывает диалоговое окно.
        CloseDialogWindow();
        // Перевод.
        if (dialogType == 0)
        {
            // Запускает ход.
            transferOrDefendCardControl.ChoiceResult(false);
        }
    }

    // Любая кнопка закрывает окно.
    public void CloseDialogWindow()
    {
        dialogWindow.SetActive(false);
    }

    /*
     * Меняет цвет кнопок в зависимости от режима энергосбережения.
     */
    public void OnPerfomanceChanged()
    {
        if (Tools.GetBoolPlayerPref(Key.powerSaving))
        {
            btnMainMenu.GetComponent<Image>().color = btnColorSD;
            btnRestart.GetComponent<Image>().color = btnColorSD;
        }
        else
        {
            btnMainMenu.GetComponent<Image>().color = btnColorHD;
            btnRestart.GetComponent<Image>().color = btnColorHD;
        }
    }

    // Показывает количество карт в колоде.
    public void SetNCardsInDeck(int n)
    {
        // Если n равно 0.
        if (n == 0)
        {
            // Отключение кнопки.
            nCardsInDeck.SetActive(false);
        }
        else
        {
            // Включение кнопки.
            if (!nCardsInDeck.activeSelf)
            {
                nCardsInDeck.SetActive(true);
            }
            nCardsInDeck.GetComponentInChildren<Text>().text = n.ToString();
        }
    }
}
