using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The lobby and the online game against the game server's stand-in, started here on a free port.
/// The other player is a peer that speaks the server's protocol.
/// </summary>
public class OnlineTests : System.IDisposable
{
    static readonly HttpClient http = new HttpClient();
    readonly GameServer server;
    readonly string site;
    GameManager gm;

    public OnlineTests()
    {
        int port = Client.FreePort();
        server = new GameServer(port, 1.0f);
        server.Start();
        // SITE_ADDRESS is static and points the client at this test's server. Post uses the same
        // address.
        site = Const.SITE_ADDRESS = "http://localhost:" + port + "/api/";
        gm = Client.Start(Client.NewPrefs());
        // Closes the first-run panel so the main menu takes clicks.
        Client.Do("click FirstRun/BtnOk");
        PlayerPrefs.SetString(Key.playerName, "Anna");
    }

    public void Dispose() { server.Stop(); }

    string Post(string path, object request)
    {
        var content = new StringContent(JsonUtility.ToJson(request), Encoding.UTF8, "application/json");
        HttpResponseMessage response = http.PostAsync(site + path, content).Result;
        // A failed status gives null. The test relies on this to see a refused turn.
        return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : null;
    }

    CreateRoomResponse CreateRoom(string name, string password, Rules rules)
    {
        // The room is created for "Peer", who holds its first seat.
        return JsonUtility.FromJson<CreateRoomResponse>(Post("lobby/createroom", new CreateRoomRequest(name, password, JsonUtility.ToJson(rules), "Peer")));
    }

    /// <summary>
    /// Room controls that are not active are left out.
    /// </summary>
    string[] RoomNames() { return gm.lobby.roomControls.Where(r => r.gameObject.activeSelf).Select(r => r.listedRoom.name).ToArray(); }

    [Fact]
    public void LobbyConnectsListsRoomsAndJoinsWithThePassword_VersionAndConnectionErrorsShow()
    {
        Client.Do("click BtnQuickGame");
        PlayerLoop.Run(2);
        Room quick = server.rooms.First(r => r.isQuikTable);
        Assert.Equal(new[] { "Anna" }, quick.seats.Select(s => s.nickname));
        Assert.StartsWith("Waiting for opponents\n1/4", gm.waitingPanel.text.text);
        Client.Do("click Waiting/BtnCancel");
        Assert.True(quick.seats[0].isLeave);
        // A seat left before the start is free again.
        Assert.Equal(0, JsonUtility.FromJson<JoinRoomResponse>(Post("lobby/joinroom", new JoinRoomRequest(quick.id, "", "Peer"))).seatNo);

        Client.Do("click BtnMultiplayer");
        Assert.StartsWith("Connecting to the server", gm.waitingPanel.text.text);
        // The connecting text stays, but the panel is hidden once the lobby is shown.
        Assert.False(gm.waitingPanel.panel.activeSelf);
        Assert.Equal(new[] { "Quick game" }, RoomNames());

        Rules rules = DefaultRules.Get();
        rules.nPlayers = 3;
        rules.isTransfer = true;
        CreateRoomResponse room = CreateRoom("Peer's table", "secret", rules);
        // Lobby polling needs this time to list the new room. Private rooms stay hidden until
        // ShowPrivate is clicked.
        PlayerLoop.Run(3.5f);
        Assert.Equal(new[] { "Quick game" }, RoomNames());
        Client.Do("click ShowPrivate");
        Assert.Equal(new[] { "Quick game", "Peer's table" }, RoomNames());

        PlayerLoop.Click(gm.lobby.roomControls[1].transform.GetChild(0).gameObject);
        Assert.Equal(gm.joinRoomControl, gm.activePanels[0]);
        // This lists the rules that differ from the player's own: 3 players and transfer on.
        Assert.Equal("Players: <color=yellow>3</color>\nTransfer: <color=yellow>yes</color>", gm.joinRoomControl.differenceMessage.text);
        Client.Do("type JoinRoom/Password wrong");
        Client.Do("click JoinRoom/BtnOk");
        Assert.True(gm.joinRoomControl.wrongPassword.activeSelf);
        Client.Do("type JoinRoom/Password secret");
        Client.Do("click JoinRoom/BtnOk");
        PlayerLoop.Run(3);
        Assert.Equal(new[] { "Peer", "Anna" }, server.rooms.First(r => r.id == room.roomId).seats.Select(s => s.nickname));
        // Hands are placed relative to the local player. Anna is in seat 1 but shown at hands[0];
        // Peer, in seat 0, is shown at hands[2].
        Assert.Equal("Anna", gm.hands[0].nickname);
        Assert.Equal("Peer", gm.hands[2].nickname);
        // The lobby's checks and polling end once the table is entered: the wait goes on, and a new
        // room does not reach the lobby's list.
        CreateRoom("Later table", "", rules);
        PlayerLoop.Run(5);
        Assert.True(gm.waitingPanel.panel.activeSelf);
        Assert.StartsWith("Waiting for opponents\n2/3", gm.waitingPanel.text.text);
        Assert.DoesNotContain("Later table", gm.lobby.roomControls.Select(r => r.listedRoom.name));

        Client.Do("click Waiting/BtnCancel");
        PlayerLoop.Run(1);
        Assert.True(server.rooms.First(r => r.id == room.roomId).seats[1].isLeave);
        Client.Do("click BtnMultiplayer");

        Client.Do("click Lobby/BtnClose");
        // A version below the server's 1.0 gives the out-of-date message. It is restored
        // afterwards.
        Application.version = "0.9";
        Client.Do("click BtnMultiplayer");
        Assert.Equal("Your version is out of date. Please update the game", gm.waitingPanel.text.text);
        Application.version = "1.0";
        Client.Do("click Waiting/BtnCancel");

        // Nothing listens on a fresh free port, so the connection error is shown.
        Const.SITE_ADDRESS = "http://localhost:" + Client.FreePort() + "/api/";
        Client.Do("click BtnMultiplayer");
        PlayerLoop.Run(3);
        Assert.Equal("No Internet connection or server is not responding", gm.waitingPanel.text.text);
        Client.Do("click Waiting/BtnFirst");
        Assert.StartsWith("Connecting to the server", gm.waitingPanel.text.text);
    }

    /// <summary>
    /// The peer plays from the server's side of the table: it opens with its first card, passes
    /// after that, beats an attack card when it can and takes otherwise.
    /// </summary>
    int PeerTurn(Room room, Room.Seat peer)
    {
        int seatNo = room.seats.IndexOf(peer);
        GameEngine engine = room.engine;
        ChangeStateOrder turn = LastTurn(room);
        // -1 means the peer played no card.
        if (turn == null || engine.state == State.EndOfGame || engine.state == State.EndOfGameOppLeave) return -1;
        bool isDefence = GameState.isDefence(turn.state);
        if ((isDefence ? turn.defenderSeatNo : turn.queueSeatNo) != seatNo) return -1;
        short type = TurnCommand.bitoTurnId;
        int cardId = 0, address = 0;
        if (turn.state == State.Defence)
        {
            // Picks the first attack card whose index is not yet in defAddress, which holds the
            // indices already covered.
            address = Enumerable.Range(0, engine.attackPile.cards.Count).First(i => !engine.defAddress.Contains(i));
            Card attack = engine.attackPile.cards[address];
            // A card beats the attack card if it is of the same suit and earlier in RANKS, or a
            // trump against a non-trump. A trump attack can only be beaten by a higher trump.
            Card beating = engine.GetPlayer(seatNo).cards.FirstOrDefault(c => c.suit == attack.suit
                ? System.Array.IndexOf(Const.RANKS, c.rank) < System.Array.IndexOf(Const.RANKS, attack.rank) : c.suit == engine.trump);
            type = beating == null ? TurnCommand.takeTurnId : TurnCommand.defendTurnId;
            cardId = beating == null ? 0 : beating.id;
        }
        else if (turn.state == State.FirstAtack && engine.attackPile.cards.Count == 0)
        {
            type = TurnCommand.atackTurnId;
            cardId = engine.GetPlayer(seatNo).cards[0].id;
        }
        // The turn cites the brokerMsgId of the latest ChangeState, as the server requires.
        Post("room/turn", new TurnCommand(room.id, peer.guid, type, turn.brokerMsgId, cardId, address));
        return type == TurnCommand.atackTurnId ? cardId : -1;
    }

    static ChangeStateOrder LastTurn(Room room)
    {
        Message last = room.messages.LastOrDefault(m => m.code == EngineOrder.ChangeStateId);
        // The message is encoded twice: an EngineOrderMessage whose order field holds the
        // ChangeStateOrder's JSON.
        return last == null ? null : JsonUtility.FromJson<ChangeStateOrder>(JsonUtility.FromJson<EngineOrderMessage>(last.message).order);
    }

    [Fact]
    public void TwoPlayersPlayAWholeGame_ATurnTheServerRefusesIsUndone_AnEmptyPollIsNoMessage_LeavingTellsTheServer()
    {
        Rules rules = DefaultRules.Get();
        rules.nPlayers = 2;
        CreateRoomResponse created = CreateRoom("", "", rules);
        Room room = server.rooms.First(r => r.id == created.roomId);
        Client.Do("click BtnMultiplayer");
        PlayerLoop.Click(gm.lobby.roomControls.First(r => r.listedRoom.id == room.id).transform.GetChild(0).gameObject);
        Client.Do("click JoinRoom/BtnOk");

        bool refused = false, seenPeerCard = false;
        var peerCards = new System.Collections.Generic.HashSet<int>();
        // Time.time advances with PlayerLoop.Run, so the game gets at most 600 seconds of loop
        // time.
        float until = Time.time + 600;
        while (!gm.msgEndGame.isActive && Time.time < until)
        {
            peerCards.Add(PeerTurn(room, room.seats[0]));
            PlayerLoop.Run(0.3f);
            seenPeerCard |= gm.atackSet.cardControls.Any(c => peerCards.Contains(c.card.id));
            Table table = gm.table;
            if (!Client.IsPlayerTurn(gm)) continue;
            CardControl[] cards = Client.HandCards(gm);
            if (!refused && table.state == State.FirstAtack && table.atackSet.cardControls.Count == 0)
            {
                // A turn with a message id the server did not ask for is refused and undone.
                gm.boardBroker.AttackTurn(cards[0].card, 999);
                Assert.Contains(cards[0], table.atackSet.cardControls);
                PlayerLoop.Run(0.5f);
                Assert.Contains(cards[0], gm.hands[0].cardControls);
                Assert.True(table.humanControl.isPlayerTurn);
                refused = true;
            }
            PlayerTurn();
        }
        Assert.True(gm.msgEndGame.isActive);
        Assert.True(refused);
        Assert.True(seenPeerCard);
        Assert.Equal(State.EndOfGame, room.engine.state);
        Assert.Equal(1, PlayerPrefs.GetInt("statMultiGames2"));
        // The last turn's seat may not move once the game is over.
        ChangeStateOrder lastTurn = LastTurn(room);
        int lastSeatNo = GameState.isDefence(lastTurn.state) ? lastTurn.defenderSeatNo : lastTurn.queueSeatNo;
        // The finished game refuses the turn with a failed status, so Post returns null.
        Assert.Null(Post("room/turn", new TurnCommand(room.id, room.seats[lastSeatNo].guid, TurnCommand.bitoTurnId, lastTurn.brokerMsgId, 0, 0)));

        Post("room/leave", new LeaveRequest(room.id, room.seats[0].guid));
        PlayerLoop.Run(2);
        // The peer's leave shows its seat as empty.
        Assert.False(gm.hands[1].isSeatOccupied);

        // Main menu on the end message ends the finished room's ClientControl. In the room the player
        // creates next, every turn is accepted and the leave reaches it.
        Client.Do("click MsgEndGame/BtnMainMenu");
        PlayerLoop.Run(1);
        Assert.Empty(gm.gameboard.GetComponents<ClientControl>());
        gm.ruleControl.rules.nPlayers = 2;
        gm.ruleControl.SaveRuleSet(true);
        Client.Do("click BtnCreate");
        Client.Do("click CreateRoom/BtnStart");
        PlayerLoop.Run(1);
        Room next = server.rooms.Last();
        Assert.StartsWith("Waiting for opponents\n1/2", gm.waitingPanel.text.text);
        // An empty answer to a poll is no message: the poll goes on and asks for the same one again.
        var empty = new HttpListener();
        empty.Prefixes.Add("http://localhost:" + Client.FreePort() + "/api/");
        empty.Start();
        var polls = new System.Collections.Concurrent.ConcurrentQueue<string>();
        new System.Threading.Thread(() =>
        {
            try
            {
                for (;;)
                {
                    // After Stop, GetContext throws, which ends the thread. As a background thread
                    // it never holds the process open.
                    HttpListenerContext context = empty.GetContext();
                    polls.Enqueue(new System.IO.StreamReader(context.Request.InputStream).ReadToEnd());
                    context.Response.Close();
                }
            }
            catch (System.Exception) { }
        }) { IsBackground = true }.Start();
        Const.SITE_ADDRESS = empty.Prefixes.First();
        PlayerLoop.Run(3);
        Const.SITE_ADDRESS = site;
        empty.Stop();
        // Over 3 seconds there are several polls, all with the same body, so the client asks for
        // the same message each time.
        Assert.True(polls.Count > 2);
        Assert.Single(polls.Distinct());
        Post("lobby/joinroom", new JoinRoomRequest(next.id, "", "Peer2"));
        int accepted = 0;
        // Allows up to 120 seconds for four turns. Each accepted turn must add a ChangeState to
        // the room.
        for (float end = Time.time + 120; accepted < 4 && Time.time < end; PlayerLoop.Run(0.3f))
        {
            PeerTurn(next, next.seats[1]);
            if (!Client.IsPlayerTurn(gm)) continue;
            int turns = next.messages.Count(m => m.code == EngineOrder.ChangeStateId);
            PlayerTurn();
            PlayerLoop.Run(1);
            Assert.True(next.messages.Count(m => m.code == EngineOrder.ChangeStateId) > turns);
            accepted++;
        }
        Assert.Equal(4, accepted);
        Client.Do("click BtnMainMenu");
        Client.Do("click ExitConfirm/BtnYes");
        PlayerLoop.Run(1);
        Assert.True(next.seats[0].isLeave);
    }

    /// <summary>
    /// The player beats an attack card when it can, opens an empty table and passes or takes
    /// otherwise.
    /// </summary>
    void PlayerTurn()
    {
        Table table = gm.table;
        CardControl[] cards = Client.HandCards(gm);
        // A result of 0 or more means the card can cover an attack card.
        CardControl defence = cards.FirstOrDefault(c => table.isCardMatchForDef(c.card) >= 0);
        CardControl attack = cards.FirstOrDefault(c => table.isCardMatchForAtack(c.card));
        if (table.state == State.Defence && defence != null) Client.Play(defence);
        else if (!GameState.isDefence(table.state) && attack != null && table.atackSet.cardControls.Count == 0) Client.Play(attack);
        else Client.Do("click BtnBito");
    }

    void StartCoroutineAndRun(System.Collections.IEnumerator routine, float seconds)
    {
        gm.lobby.StartCoroutine(routine);
        PlayerLoop.Run(seconds);
    }
}
