/*
 * Runs the online lobby: activation checks the client version with the server, and only a "0"
 * reply starts a loop that fetches the room list three seconds after each fetch and rebuilds the
 * rows as RoomControl objects. The tables panel grows 70 units per visible row, and the saved
 * "showPrivate" preference decides whether password rooms are visible. Creating or joining a room
 * posts JSON to the server; on success OnJoinRoom stops this component's coroutines and hands the
 * table id, player guid, seat and rules to a new ClientControl on the game board.
 * OpenAndJoinDefault makes room-list rebuilds auto-join the quick table.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class Lobby : PanelControl
{
    public Button btnCreate;
    public Button btnClose;
    public Button btnSettings;
    public GameObject listedTablePrefab;
    public Transform tablesPanel;
    private RectTransform rtTablesPanel;
    public List<ListedTableControl> tables;
    public List<RoomControl> roomControls;
    public CreateRoomControl createRoomControl;
    public Toggle toggleShowPrivate;
    public GameObject lobbyFirstRun;

    /// <summary>
    /// Set by OpenAndJoinDefault and cleared in Deactivate; while true, every room-list rebuild
    /// starts a join on the quick table with an empty password.
    /// </summary>
    public bool isAutoJoinDefault;
    /// <summary>
    /// True only after a successful join of a room listed as the quick table; creating a room sets
    /// it false.
    /// </summary>
    public bool isQuikTableJoined;
    public bool defaultIsCoverReturningTurn;

    /// <summary>
    /// Mirrors the "showPrivate" PlayerPrefs entry, which Initialize creates as false when it is
    /// missing.
    /// </summary>
    private bool showPrivate;
    private bool isCheckedVersion;
    /// <summary>
    /// Guards StartLobbySync so only one polling loop runs; clearing it ends the loop at its next
    /// check, after the current fetch and wait.
    /// </summary>
    private bool isLobbySyncActive;
    private bool isRoomSyncActive;

    public override void Initialize()
    {
        base.Initialize();
        btnCreate.onClick.AddListener(OnCreateClick);
        btnClose.onClick.AddListener(OnCloseClick);
        btnSettings.onClick.AddListener(OnSettingsClick);

        rtTablesPanel = tablesPanel.GetComponent<RectTransform>();

        if (PlayerPrefs.HasKey("showPrivate"))
        {
            showPrivate = Tools.GetBoolPlayerPref("showPrivate");
        }
        else
        {
            Tools.SetBoolPlayerPref("showPrivate", false);
            showPrivate = false;
        }
        toggleShowPrivate.isOn = showPrivate;
        toggleShowPrivate.onValueChanged.AddListener(ShowPrivateToggleChanged);
    }

    public override void Activate()
    {
        base.Activate();
        StartCoroutine(CheckVersion());

        // Only the key's presence matters and the stored 0 is never read here, so the first-run
        // hint shows once unless PlayerPrefs are cleared.
        if (!PlayerPrefs.HasKey("lobbyFirstRun"))
        {
            lobbyFirstRun.SetActive(true);
            PlayerPrefs.SetInt("lobbyFirstRun", 0);
        }
    }

    public override void Deactivate()
    {
        // Initializes first if needed, so StopLobbySync and the base call also work on a panel
        // that was never set up.
        if (!isInitialized)
        {
            Initialize();
        }
        // Clearing the flag means a later plain Open does not auto-join the quick table.
        isAutoJoinDefault = false;
        StopLobbySync();
        base.Deactivate();
    }

    public void OnSettingsClick()
    {
        GameManager.instance.settingsPanel.Open();
        GameManager.instance.settingsPanel.OnButtonMainRulesClick();
    }

    private void OnCloseClick()
    {
        Close();
    }

    public override void EscapePressed()
    {
        OnCloseClick();
    }

    public void OpenAndJoinDefault()
    {
        isAutoJoinDefault = true;
        Open();
    }

    private void ShowPrivateToggleChanged(bool _showPrivate)
    {
        showPrivate = _showPrivate;
        Tools.SetBoolPlayerPref("showPrivate", showPrivate);
        // Only password rooms change visibility; public rooms stay shown either way.
        foreach (RoomControl roomControl in roomControls)
        {
            if (roomControl.listedRoom.isPassword)
            {
                ShowTable(roomControl, showPrivate);
            }
        }
    }

    public void ShowTable(RoomControl roomControl, bool isShow)
    {
        // Height changes only when visibility actually flips, so passing the current state leaves
        // the size alone; e.g. showing two hidden rows adds 140.
        if (isShow && !roomControl.gameObject.activeSelf)
        {
            rtTablesPanel.sizeDelta = new Vector2(0, rtTablesPanel.sizeDelta.y + 70);
        }
        else if (!isShow && roomControl.gameObject.activeSelf)
        {
            rtTablesPanel.sizeDelta = new Vector2(0, rtTablesPanel.sizeDelta.y - 70);
        }
        roomControl.gameObject.SetActive(isShow);
    }

    public IEnumerator CheckVersion()
    {
        // Tries up to three times, one second apart, waiting on the first two; only the third call
        // passes isLastCheck, so connection or server errors reach the waiting panel only after
        // every attempt fails, while a wrong-version reply sets the flag and stops the retries.
        isCheckedVersion = false;

        gm.waitingPanel.Show(PanelWaiting.connectingToServerId);
        yield return StartCoroutine(SendCheckVersion(false));
        if (!isCheckedVersion)
        {
            yield return new WaitForSeconds(1);
            yield return StartCoroutine(SendCheckVersion(false));
        }
        if (!isCheckedVersion)
        {
            yield return new WaitForSeconds(1);
            StartCoroutine(SendCheckVersion(true));
        }
    }

    public IEnumerator SendCheckVersion(bool isLastCheck)
    {
        // Every "b" is removed before sending, so a version such as "1.2b" is sent as "1.2".
        string clientVersion = Application.version.Replace("b", string.Empty);

        // This coroutine can run before Initialize, so it initializes first.
        if (!isInitialized)
        {
            Initialize();
        }

        OpenLobbyRequest openLobbyRequest = new OpenLobbyRequest(clientVersion);

        UnityWebRequest request = UnityWebRequest.Post(Const.SITE_ADDRESS + "lobby/openlobby", "POST");
        string jsonData = JsonUtility.ToJson(openLobbyRequest);
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData.ToCharArray());
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        // On failure isCheckedVersion stays false, which is what makes CheckVersion retry.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
            if (isLastCheck)
            {
                if (request.isNetworkError)
                {
                    gm.waitingPanel.Show(PanelWaiting.noConnectionId);
                }
                else if (request.isHttpError)
                {
                    gm.waitingPanel.Show(PanelWaiting.serverErrorId, request.error);
                }
            }
        }
        else
        {
            // A body of exactly "0" is taken as acceptance and starts polling; any other body
            // shows the wrong-version message.
            if (request.downloadHandler.text == "0")
            {
                gm.waitingPanel.Deactivate();
                StartCoroutine(StartLobbySync());
            }
            else
            {
                Debug.Log("Wrong version");
                gm.waitingPanel.Show(PanelWaiting.wrongVersionId);
            }
            isCheckedVersion = true;
        }
    }

    private IEnumerator StartLobbySync()
    {
        if (!isLobbySyncActive)
        {
            isLobbySyncActive = true;
            // Each pass waits for GetRooms to finish and then three seconds, so polls never
            // overlap.
            while (isLobbySyncActive)
            {
                yield return StartCoroutine(GetRooms());
                yield return new WaitForSeconds(3);
            }
        }
    }

    public void StopLobbySync()
    {
        StopCoroutine(StartLobbySync());
        isLobbySyncActive = false;
    }

    private IEnumerator GetRooms()
    {
        UnityWebRequest request = UnityWebRequest.Post(Const.SITE_ADDRESS + "lobby/getrooms", "POST");
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            // JsonUtility cannot parse a top-level JSON array, so the reply is wrapped as a rooms
            // field: [{...},{...}] becomes {"rooms": [{...},{...}]}.
            string jsonArray = "{\"rooms\": " + request.downloadHandler.text + "}";
            ListedRoomData listedRoomData = JsonUtility.FromJson<ListedRoomData>(jsonArray);
            UpdateRoomList(listedRoomData.rooms);
            Debug.Log("listedRoomData.rooms.Length: " + listedRoomData.rooms.Length);
        }
    }

    public void UpdateRoomList(ListedRoom[] listedRooms)
    {
        // Rows are rebuilt from scratch on every poll; ClearList destroys the old rows and sets
        // the height to 0 before the new rows add theirs back.
        ClearList();

        roomControls = new List<RoomControl>();

        foreach (ListedRoom listedRoom in listedRooms)
        {
            GameObject roomGO = Instantiate(listedTablePrefab, tablesPanel);
            RoomControl roomControl = roomGO.GetComponent<RoomControl>();
            roomControl.Set(listedRoom, this);
            roomControls.Add(roomControl);

            // Hidden password rooms add no height; e.g. three rooms with one private while
            // showPrivate is off give a height of 140.
            if (listedRoom.isPassword && !showPrivate)
            {
                roomControl.gameObject.SetActive(false);
            }
            else
            {
                rtTablesPanel.sizeDelta = new Vector2(rtTablesPanel.sizeDelta.x, rtTablesPanel.sizeDelta.y + 70);
            }

            if (listedRoom.isQuikTable)
            {
                // The quick table is moved to the top of the list.
                roomControl.transform.SetAsFirstSibling();
                if (isAutoJoinDefault)
                {
                    StartCoroutine(JoinRoom(roomControl.listedRoom, ""));
                }
            }
        }
    }

    public void ClearList()
    {
        foreach (RoomControl roomControl in roomControls)
        {
            Destroy(roomControl.gameObject);
        }
        roomControls.Clear();
        rtTablesPanel.sizeDelta = new Vector2(rtTablesPanel.sizeDelta.x, 0f);
    }

    private void OnCreateClick()
    {
        createRoomControl.Open();
    }

    /// <summary>
    /// Sends the player's current rule set as a JSON string nested inside the request, with the
    /// table name, password and filtered nickname; on success the creator enters the new room at
    /// seat 0 with those same rules, while errors are only logged.
    /// </summary>
    public IEnumerator CreateRoom(string tableName, string password)
    {
        Rules rules = GameManager.instance.ruleControl.GetRuleSet();
        string rulesJson = JsonUtility.ToJson(rules);

        CreateRoomRequest createRoomRequest = new CreateRoomRequest(tableName, password, rulesJson, GetNickname());
        string jsonData = JsonUtility.ToJson(createRoomRequest);

        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData.ToCharArray());

        UnityWebRequest request = new UnityWebRequest(Const.SITE_ADDRESS + "lobby/createroom", "POST");
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.SetRequestHeader("Content-Type", "application/json");
        DownloadHandlerBuffer buffer = new DownloadHandlerBuffer();
        request.downloadHandler = buffer;

        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            CreateRoomResponse createRoomResponse = JsonUtility.FromJson<CreateRoomResponse>(request.downloadHandler.text);
            isQuikTableJoined = false;
            OnJoinRoom(createRoomResponse.roomId, createRoomResponse.playerGuid, 0, rules);
        }
    }

    /// <summary>
    /// Posts the room id, password and nickname; on success the server's guid and seat are combined
    /// with the rules taken from the listed room.
    /// </summary>
    public IEnumerator JoinRoom(ListedRoom listedRoom, string password)
    {
        JoinRoomRequest joinRoomRequest = new JoinRoomRequest(listedRoom.id, password, GetNickname());
        string jsonData = JsonUtility.ToJson(joinRoomRequest);

        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData.ToCharArray());

        UnityWebRequest request = new UnityWebRequest(Const.SITE_ADDRESS + "lobby/joinroom", "POST");
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.SetRequestHeader("Content-Type", "application/json");
        DownloadHandlerBuffer buffer = new DownloadHandlerBuffer();
        request.downloadHandler = buffer;

        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
            // The join panel stays open; a refused password is shown there.
            gm.waitingPanel.Deactivate();
            // A 403 status shows the wrong-password message; any other failure hides it.
            gm.joinRoomControl.wrongPassword.SetActive(request.responseCode == 403);
        }
        else
        {
            JoinRoomResponse joinRoomResponse = JsonUtility.FromJson<JoinRoomResponse>(request.downloadHandler.text);
            isQuikTableJoined = listedRoom.isQuikTable;
            OnJoinRoom(listedRoom.id, joinRoomResponse.playerGuid, joinRoomResponse.seatNo, listedRoom.rules);
        }
    }

    private string GetNickname()
    {
        // The stored player name passes through BadWordFilter before being sent as the nickname.
        return BadWordFilter.Filter(PlayerPrefs.GetString(Key.playerName));
    }

    private void OnJoinRoom(int tableId, string playerGuid, int seatNo, Rules rules)
    {
        Debug.Log("OnJoinRoom");

        // Stops every coroutine on this component, which ends the room polling loop and any
        // pending version retry before the game client takes over.
        StopAllCoroutines();

        ClientControl clientControl = gm.gameboard.gameObject.AddComponent<ClientControl>();
        clientControl.Set(tableId, playerGuid, seatNo, rules);
    }
}
