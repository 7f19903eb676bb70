/*
 * Runs a MasterServer scene on a free local port and talks to it over UnetClient connections, each
 * of which opens with an OpenLobby message carrying a client version. The constructor resets the
 * player loop and builds the scene for each test, and Dispose closes every client before it stops
 * the server. The first test walks the lobby: listing, version refusal, creating, joining,
 * cancelling and starting tables, a late joiner, clean-up after a disconnect, then restart and
 * stop from the server's own buttons. The second plays two-player matches with Seat bots and
 * checks numbered messages, refused stale turns, removal by timeout, reconnection and a reshuffle
 * demand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class MasterServerTests : System.IDisposable
{
    readonly MasterServer master;
    /// <summary>
    /// Found by opening a loopback listener on port 0 and reading the port the system gave it.
    /// </summary>
    readonly int port = Client.FreePort();
    readonly List<UnetClient> clients = new List<UnetClient>();

    public MasterServerTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.output = Client.screen = new System.IO.StringWriter();
        Debug.log = System.IO.TextWriter.Null;
        MasterServer.instance = null;
        master = MasterScene.Build(port);
        PlayerLoop.LoadScene();
        // One frame lets the scene start the server, whose status text the first assertion reads.
        PlayerLoop.Frame();
    }

    public void Dispose()
    {
        // Clients are closed before the server stops, and so is every connection opened during the
        // test, because Connect records each one.
        foreach (UnetClient client in clients) client.Close();
        master.StopServer();
    }

    UnetClient Connect(float version, int toPort = 0)
    {
        // A toPort of 0 means the port this fixture's server was built on.
        var client = new UnetClient(toPort == 0 ? port : toPort);
        clients.Add(client);
        // Every connection begins with OpenLobby; the server answers a current version with a
        // TableList and an old one with WrongVersion.
        client.Send(ClientMessage.OpenLobbyId, new ClientMessage.OpenLobby { clientVersion = version });
        return client;
    }

    static string Rules(int nPlayers)
    {
        Rules rules = DefaultRules.Get();
        rules.nPlayers = nPlayers;
        return JsonUtility.ToJson(rules);
    }

    [Fact]
    public void LobbyListsTablesSeatsPlayersAndStartsACustomGame_RestartAndStopWork()
    {
        Assert.Equal("Server started: port " + port + "\nOpen Tables = 1\nActive Tables = 0\nconnections.Count = 0", master.info.text);
        UnetClient creator = Connect(1.0f);
        ServerMessage.TableList listed = creator.Wait<ServerMessage.TableList>(ServerMessage.TableListId);
        Assert.True(listed.isDefault);
        // Version 0.5 is refused, and the reply carries an empty payload.
        Connect(0.5f).Wait<ServerMessage.Empty>(ServerMessage.WrongVersionId);

        creator.Send(ClientMessage.CreateTableRequestId, new ClientMessage.CreateTableRequest { tableName = "", password = "", rules = Rules(4), nickname = "Anna" });
        ServerMessage.TableJoined joined = creator.Wait<ServerMessage.TableJoined>(ServerMessage.TableJoinedId);
        Assert.True(joined.isJoined);
        // One seated player out of four is not enough to start; once two more join, the same
        // message arrives with isEnable true.
        Assert.False(creator.Wait<ServerMessage.EnableStartCustomGame>(ServerMessage.EnableStartCustomGameId).isEnable);
        Assert.Equal("Table " + joined.tableId, creator.Wait<ServerMessage.TableList>(ServerMessage.TableListId).tableName);

        UnetClient second = Connect(1.0f), third = Connect(1.0f);
        foreach (UnetClient client in new[] { second, third })
        {
            client.Send(ClientMessage.JoinTableRequestId, new ClientMessage.JoinTableRequest { tableId = joined.tableId, nickname = "Boris" });
            Assert.True(client.Wait<ServerMessage.TableJoined>(ServerMessage.TableJoinedId).isJoined);
        }
        Assert.True(creator.Wait<ServerMessage.EnableStartCustomGame>(ServerMessage.EnableStartCustomGameId).isEnable);
        UnetClient.RunUntil(() => creator.All<ServerMessage.TableState>(ServerMessage.TableStateId).Any(t => t.nActivePlayers == 3), creator);
        // Cleared so that the next wait can match only TableState messages sent after the cancel,
        // not the one that already showed three players.
        creator.received.Clear();
        third.Send(ClientMessage.CancelTableJoiningId, new ClientMessage.CancelTableJoining { tableId = joined.tableId });
        UnetClient.RunUntil(() => creator.All<ServerMessage.TableState>(ServerMessage.TableStateId).Any(t => t.nActivePlayers == 2), creator, second, third);
        creator.Send(ClientMessage.StartCustomGameId, new ClientMessage.StartCustomGame { tableId = joined.tableId });
        // Both remaining players get StartGame with the names in seat order; the player who
        // cancelled must get none.
        foreach (UnetClient client in new[] { creator, second })
            Assert.Equal(new[] { "Anna", "Boris" }, client.Wait<ServerMessage.StartGame>(ServerMessage.StartGameId, creator, second).playerNames);
        Assert.Empty(third.All<ServerMessage.StartGame>(ServerMessage.StartGameId));
        // A second of game time lets the server refresh its status text to count the running
        // table.
        PlayerLoop.Run(1);
        Assert.Contains("Active Tables = 1", master.info.text);

        // A late joiner replays the whole history under its own id, and its confirmations drain
        // its own buffer.
        UnetClient joiner = Connect(1.0f);
        joiner.tableId = joined.tableId;
        // Confirmations stay off until playerId has been taken from the StartGame reply, then they
        // are switched on.
        joiner.confirm = false;
        joiner.Send(ClientMessage.JoinTableRequestId, new ClientMessage.JoinTableRequest { tableId = joined.tableId, nickname = "Vera" });
        ServerMessage.StartGame start = joiner.Wait<ServerMessage.StartGame>(ServerMessage.StartGameId);
        RemotePlayer vera = PlayerLoop.FindObject("Vera").GetComponent<RemotePlayer>();
        Assert.Equal(vera.player.id, start.playerId);
        joiner.playerId = start.playerId;
        joiner.confirm = true;
        UnetClient.RunUntil(() => vera.buffer.Count == 0, joiner);
        // The numbers received must be exactly 1 to the highest one, each once, for example 1 to
        // 40 with no gap or repeat.
        Assert.Equal(Enumerable.Range(1, joiner.numbers.Max()), joiner.numbers.OrderBy(n => n));

        // A player who opened a table alone and joined another is gone from both once it
        // disconnects.
        UnetClient dora = Connect(1.0f), eva = Connect(1.0f);
        dora.Send(ClientMessage.CreateTableRequestId, new ClientMessage.CreateTableRequest { tableName = "", password = "", rules = Rules(3), nickname = "Dora" });
        int doraTableId = dora.Wait<ServerMessage.TableJoined>(ServerMessage.TableJoinedId).tableId;
        eva.Send(ClientMessage.CreateTableRequestId, new ClientMessage.CreateTableRequest { tableName = "", password = "", rules = Rules(3), nickname = "Eva" });
        int evaTableId = eva.Wait<ServerMessage.TableJoined>(ServerMessage.TableJoinedId).tableId;
        dora.Send(ClientMessage.JoinTableRequestId, new ClientMessage.JoinTableRequest { tableId = evaTableId, nickname = "Dora" });
        Assert.True(dora.Wait<ServerMessage.TableJoined>(ServerMessage.TableJoinedId).isJoined);
        dora.Close();
        // Dora's own table is removed, and Eva's table keeps only Eva as a joined player.
        UnetClient.RunUntil(() => master.openTables.All(t => t.id != doraTableId), eva);
        Assert.Single(master.openTables.First(t => t.id == evaTableId).joinedPlayers);

        int newPort = Client.FreePort();
        // Restart goes through the server's own input field and button, as a person would use
        // them.
        PlayerLoop.Execute("type Port " + newPort);
        PlayerLoop.Execute("click BtnRestart");
        PlayerLoop.Run(1);
        Assert.StartsWith("Server started: port " + newPort, master.info.text);
        UnetClient late = Connect(1.0f, newPort);
        late.Wait<ServerMessage.TableList>(ServerMessage.TableListId);

        PlayerLoop.Execute("click BtnStop");
        UnetClient refused = Connect(1.0f, newPort);
        // After Stop, a new connection to the restarted port is expected to be closed by the other
        // side.
        UnetClient.RunUntil(() => refused.isClosed, refused);
    }

    /// <summary>
    /// A player's view of the match from its messages: its seat, its hand and the attack pile. It
    /// opens with its first card, passes after that, takes when attacked and confirms a beaten
    /// bout, each time answering the ChangeState's number.
    /// </summary>
    class Seat
    {
        public UnetClient client;
        /// <summary>
        /// read indexes the next unhandled entry of client.received, so each Play call handles only
        /// messages that arrived since the last call.
        /// </summary>
        public int seatNo, read;
        /// <summary>
        /// isPlaying false makes the seat ignore ChangeState so the server has to act on its
        /// timeout; isStaleSent limits the seat to one stale turn in all.
        /// </summary>
        public bool isPlaying = true, isStaleSent;
        public List<int> hand = new List<int>();
        /// <summary>
        /// Cards on the attack pile, counted from Move messages that leave or reach the attack pile
        /// id.
        /// </summary>
        public int attack;
        /// <summary>
        /// refused counts negative confirmations; answered is the last msgNo replied to, so a
        /// repeated ChangeState is not answered twice.
        /// </summary>
        public int refused, answered;

        public void Play()
        {
            for (; read < client.received.Count; read++)
            {
                var (type, payload) = client.received[read];
                if (type == ServerMessage.StartGameId)
                {
                    var start = UnetClient.Read<ServerMessage.StartGame>(payload);
                    client.playerId = start.playerId;
                    // Seat number is the position of the player's own id in playersId, and Move
                    // messages use that number as the pile id of the hand.
                    seatNo = System.Array.IndexOf(start.playersId, start.playerId);
                }
                else if (type == ServerMessage.StartRoundId) { hand.Clear(); attack = 0; }
                else if (type == ServerMessage.MoveId)
                {
                    var move = UnetClient.Read<ServerMessage.Move>(payload);
                    if (move.sourcePileId == seatNo) hand.Remove(move.cardId);
                    if (move.targetPileId == seatNo) hand.Add(move.cardId);
                    if (move.sourcePileId == Const.ATTACK_PILE_ID) attack--;
                    if (move.targetPileId == Const.ATTACK_PILE_ID) attack++;
                }
                else if (type == ServerMessage.ReceiveMessageConfirmId && !UnetClient.Read<ServerMessage.RecieveMessageConfirm>(payload).isConfirmed) refused++;
                else if (type == ServerMessage.ChangeStateId && isPlaying)
                {
                    var change = UnetClient.Read<ServerMessage.ChangeState>(payload);
                    State state = (State)change.gameState;
                    bool isDefence = GameState.isDefence(state);
                    // Replies only when the player is active and is the defender in a defence
                    // state or the queue player otherwise, and the number is newer than the last
                    // answer.
                    if (!change.isPlayerActive || (isDefence ? change.defenderId : change.queuePlayerId) != client.playerId || change.msgNo <= answered) continue;
                    answered = change.msgNo;
                    // Defence means take, a first attack on an empty pile plays the first card in
                    // hand, and every other state gets a Bito.
                    int turnType = TurnCommand.bitoTurnId, card = 0;
                    if (state == State.Defence) turnType = TurnCommand.takeTurnId;
                    else if (state == State.FirstAtack && attack == 0) { turnType = TurnCommand.atackTurnId; card = hand[0]; }
                    if (!isStaleSent)
                    {
                        // The same turn with the previous number is sent once per seat, and the
                        // server is expected to refuse it, which is why each seat ends with
                        // refused equal to 1.
                        client.Send(ClientMessage.TurnID, new ClientMessage.Turn { tableId = client.tableId, msgNo = change.msgNo - 1, playerId = client.playerId, type = turnType, cardID = card });
                        isStaleSent = true;
                    }
                    client.Send(ClientMessage.TurnID, new ClientMessage.Turn { tableId = client.tableId, msgNo = change.msgNo, playerId = client.playerId, type = turnType, cardID = card });
                }
            }
        }
    }

    static void Play(System.Func<bool> until, params Seat[] seats)
    {
        // Each step of the run lets every seat handle its new messages before the stop condition
        // is checked.
        UnetClient.RunUntil(() => { foreach (Seat seat in seats) seat.Play(); return until(); }, seats.Select(s => s.client).ToArray());
    }

    [Fact]
    public void AMatchRunsOnNumberedConfirmedMessages_StaleTurnsAreRefused_TimeoutsRemoveAPlayer_AClientReconnects()
    {
        UnetClient a = Connect(1.0f), b = Connect(1.0f);
        a.Send(ClientMessage.CreateTableRequestId, new ClientMessage.CreateTableRequest { tableName = "", password = "", rules = Rules(2), nickname = "Anna" });
        int tableId = a.tableId = b.tableId = a.Wait<ServerMessage.TableJoined>(ServerMessage.TableJoinedId).tableId;
        a.confirm = false;
        b.Send(ClientMessage.JoinTableRequestId, new ClientMessage.JoinTableRequest { tableId = tableId, nickname = "Boris" });
        var anna = new Seat { client = a };
        var boris = new Seat { client = b };
        Play(() => a.received.Count(m => m.type == ServerMessage.StartGameId) >= 2, anna, boris);
        // Anna's confirmations are switched back on once she has seen two StartGame messages.
        a.confirm = true;

        Play(() => a.All<ServerMessage.EndRound>(ServerMessage.EndRoundId).Any() && b.All<ServerMessage.EndRound>(ServerMessage.EndRoundId).Any(), anna, boris);
        Assert.Equal(Enumerable.Range(1, a.numbers.Max()), a.numbers.OrderBy(n => n));
        ServerTable table = PlayerLoop.FindObject("Anna").transform.parent.GetComponent<ServerTable>();
        // No message number occurs twice in the table's history.
        Assert.Equal(table.history.Select(m => m.msgNo).Distinct().Count(), table.history.Count);
        Assert.Equal(1, anna.refused);
        Assert.Equal(1, boris.refused);

        // Anna comes back on a new connection and gets the next game's messages there.
        var back = new UnetClient(port) { tableId = tableId, playerId = a.playerId };
        clients.Add(back);
        back.Send(ClientMessage.ReconnectedID, new ClientMessage.Reconnected { tableId = tableId, playerId = a.playerId });
        // The new Seat keeps Anna's seat number and counts its stale turn as already sent, so it
        // sends no second one.
        var again = new Seat { client = back, seatNo = anna.seatNo, isStaleSent = true };
        // Boris stops answering, so the match goes on only until the server removes him by
        // timeout.
        boris.isPlaying = false;
        Play(() => b.All<ServerMessage.LeaveConfirm>(ServerMessage.LeaveConfirmId).Any(), again, boris);
        Assert.True(b.All<ServerMessage.LeaveConfirm>(ServerMessage.LeaveConfirmId).First().isDisconnectByTimeout);
        // The reconnected client learns which player was removed, and a new round has started on
        // its connection.
        Assert.Equal(b.playerId, back.Wait<ServerMessage.PlayerRemovedByTimeout>(ServerMessage.PlayerRemovedByTimeoutId).playerId);
        Assert.Contains(back.received, m => m.type == ServerMessage.StartRoundId);

        // The removal is sent once; the removed player's turns are played at their timeout to the
        // game's end.
        int ends = back.All<ServerMessage.EndRound>(ServerMessage.EndRoundId).Count();
        Play(() => back.All<ServerMessage.EndRound>(ServerMessage.EndRoundId).Count() > ends, again, boris);
        // Boris got exactly one LeaveConfirm, and no further removal notice arrived on the
        // reconnected client.
        Assert.Single(b.All<ServerMessage.LeaveConfirm>(ServerMessage.LeaveConfirmId));
        Assert.Empty(back.All<ServerMessage.PlayerRemovedByTimeout>(ServerMessage.PlayerRemovedByTimeoutId));

        // A reshuffle demand after the next deal's check reaches the engine: 117, then a new deal.
        int checks = back.received.Count(m => m.type == ServerMessage.CheckReshuffleId);
        // Plays until a new CheckReshuffle arrives, so that the demand answers the current deal's
        // check.
        Play(() => back.received.Count(m => m.type == ServerMessage.CheckReshuffleId) > checks, again, boris);
        back.Send(ClientMessage.DemandReshuffleId, new ClientMessage.DemandReshuffle { tableId = tableId, playerId = a.playerId });
        // Finished once a StartRound follows a Reshuffle message, that is, a fresh deal after the
        // demand.
        Play(() => back.received.SkipWhile(m => m.type != ServerMessage.ReshuffleId).Any(m => m.type == ServerMessage.StartRoundId), again, boris);

        back.Send(ClientMessage.LeaveTableId, new ClientMessage.LeaveTable { tableId = tableId, playerId = a.playerId });
        // A player leaving on request gets isDisconnectByTimeout false, unlike Boris's removal.
        Assert.False(back.Wait<ServerMessage.LeaveConfirm>(ServerMessage.LeaveConfirmId).isDisconnectByTimeout);
    }
}
