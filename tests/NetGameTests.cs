/*
 * Drives two real clients against a live server and checks what their windows show. NetClient
 * opens a lobby the way a started client does, sets a name and waits until the server lists it.
 * StartGame clicks start and pumps both clients until each has found its game window. Every wait
 * goes through NetClient.Pump, which keeps the Windows Forms message loop running so lobby events
 * and game frames advance between checks, and fails after the shared 30-second limit. One test
 * builds a GameDriver on its own, without a server, and feeds a Round straight in.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Canon;
using ChtiCanon;
using Shared;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A client as Main starts it with a server's address: its ConnectionManager and lobby window.
    /// Dispose closes its windows, and so its connection, before the server is stopped: a dropped
    /// connection would show a box and end the test run.
    /// </summary>
    class NetClient : IDisposable
    {
        public readonly ConnectionManager Connection;
        public readonly Lobby Lobby;
        GameDriver game;

        public NetClient(ServerProcess server, string name)
        {
            // GameDriver's static constructor is made to run first, before this client's
            // connection or windows exist.
            RuntimeHelpers.RunClassConstructor(typeof(GameDriver).TypeHandle);
            Connection = new ConnectionManager(IPAddress.Loopback, server.Port);
            Lobby = new Lobby(Connection);
            Lobby.Show();
            Lobby.name.Text = name;
            Lobby.setName.PerformClick();
            // The lobby lists each user as a ready mark and a name, so "[ ] Ann" means the server
            // has taken the new name and the user is not yet ready.
            Pump(() => Lobby.users.Items.Contains("[ ] " + name));
        }

        /// <summary>
        /// Runs the windows (the lobbies' events, the games' frames) until the condition holds.
        /// </summary>
        public static void Pump(Func<bool> condition)
        {
            // Each step handles pending window messages and then sleeps 5 ms. The condition is
            // checked before the first step, so one that already holds returns at once.
            Wait.Until(condition, () =>
            {
                Application.DoEvents();
                Thread.Sleep(5);
            });
        }

        public string Users
        {
            // Entries keep their list order, e.g. "[ ] Ann,[x] Bob".
            get { return string.Join(",", Lobby.users.Items.Cast<string>()); }
        }

        /// <summary>
        /// The game the lobby opened, null before.
        /// </summary>
        public GameDriver Game
        {
            get
            {
                // This client's game window is the one whose game thread holds this client's own
                // ConnectionManager, which tells the two clients' windows apart within one
                // process.
                GameControl c = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<GameControl>())
                    .FirstOrDefault(g => g.GameThread.Connection == Connection);
                // The first driver found is cached and returned from then on. This matters once a
                // game ends and its thread's Connection becomes null, because the search above
                // would then no longer match.
                if (game == null && c != null)
                    game = new GameDriver(c);
                return game;
            }
        }

        public void Dispose()
        {
            // The game window is closed first. Closing it also disposes the lobby (as the closing
            // test shows), so the lobby is checked before it is closed.
            if (game != null && !game.Control.IsDisposed)
                game.Control.FindForm().Close();
            if (!Lobby.IsDisposed)
                Lobby.Close();
        }
    }

    public class NetGameTests
    {
        static void StartGame(NetClient a, NetClient b)
        {
            // Only Ann's button is clicked, and both clients must still get a game.
            a.Lobby.start.PerformClick();
            NetClient.Pump(() => a.Game != null && b.Game != null);
        }

        static int Cheats(GameDriver g)
        {
            // Each cheat screen is a separate component, so the count says how many have been
            // shown.
            return g.Components.OfType<CanonInterface.CheatScreen>().Count();
        }

        [Fact]
        public void LobbyShowsUsersReadyMarksAndChat()
        {
            using (ServerProcess server = new ServerProcess())
            using (NetClient a = new NetClient(server, "Ann"))
            using (NetClient b = new NetClient(server, "Bob"))
            {
                // Bob's ready mark must reach both lobbies through the server, while Ann stays
                // unready.
                b.Lobby.ready.Checked = true;
                NetClient.Pump(() => a.Users == "[ ] Ann,[x] Bob" && b.Users == "[ ] Ann,[x] Bob");
                a.Lobby.message.Text = "hello";
                a.Lobby.send.PerformClick();
                string line = "Ann: hello" + Environment.NewLine;
                // The chat text ends each line with a newline, and the sender gets its own message
                // back as well.
                NetClient.Pump(() => a.Lobby.chat.Text == line && b.Lobby.chat.Text == line);
            }
        }

        [Fact]
        public void GamesFollowTheServersSlotsRoundsShotsAndWinner()
        {
            using (ServerProcess server = new ServerProcess())
            using (NetClient a = new NetClient(server, "Ann"))
            using (NetClient b = new NetClient(server, "Bob"))
            {
                StartGame(a, b);
                GameDriver ga = a.Game, gb = b.Game;
                // pos holds each player's slot, and both clients must receive the same slots from
                // the server.
                int[] pos = ga.Control.GameThread.Game.pos;
                Assert.Equal(pos, gb.Control.GameThread.Game.pos);
                foreach (GameDriver g in new[] { ga, gb })
                {
                    Assert.Equal(new[] { "Ann", "Bob" }, g.Players.Select(p => p.Name));
                    // Each fort's X comes from its slot: slot 0 gives 110, and slot 2 gives 510.
                    Assert.Equal(pos.Select(s => 110f + 200 * s), g.Players.Select(p => p.X));
                }

                // The first round goes to player 0, Ann, on both clients.
                NetClient.Pump(() => ga.TurnPlayer.CanFire && gb.TurnPlayer.CanFire);
                Assert.Same(ga.Players[0], ga.TurnPlayer);
                Assert.Same(gb.Players[0], gb.TurnPlayer);
                ga.Fire(ga.Players[0].X + 30, 440, 1);
                NetClient.Pump(() => ga.Players[1].CanFire && gb.Players[1].CanFire);
                Assert.Same(ga.Players[1], ga.TurnPlayer);
                Assert.Same(gb.Players[1], gb.TurnPlayer);
                // The shot aimed 30 px right of Ann's own fort must have hurt her without killing
                // her.
                Assert.InRange(ga.Players[0].Life, 1, 99);
                Assert.Equal(ga.Players.Select(p => p.Life), gb.Players.Select(p => p.Life));
                // The terrain must match too: every 4th pixel with x from 0 to 1276 and y from 200
                // to 396 is compared between the two clients.
                for (int x = 0; x < 1280; x += 4)
                    for (int y = 200; y < 400; y += 4)
                        Assert.Equal(ga.Game.Terrain.getPixel(x, y), gb.Game.Terrain.getPixel(x, y));

                // Ann's life is set to zero by hand on both clients, so Bob's next shot ends the
                // game with him as winner.
                ga.Players[0].Life = gb.Players[0].Life = 0;
                gb.Fire(gb.Players[1].X + 30, 440, 1);
                // The end of a game shows as a null Connection on the game thread. The drivers
                // stay reachable because NetClient cached them.
                NetClient.Pump(() => ga.Control.GameThread.Connection == null && gb.Control.GameThread.Connection == null);
                foreach (GameDriver g in new[] { ga, gb })
                    Assert.Equal("Bob", GameDriver.Field<string>(g.Components.OfType<CanonInterface.WinnerScreen>().Single(), "name"));
                // The server's own console must confirm the winner as well.
                server.WaitConsole("Winner : Bob");
            }
        }

        [Fact]
        public void TurnToADeadFortAndAnUnknownWeaponShowTheCheatScreen()
        {
            using (ServerProcess server = new ServerProcess())
            using (NetClient a = new NetClient(server, "Ann"))
            using (NetClient b = new NetClient(server, "Bob"))
            {
                StartGame(a, b);
                GameDriver ga = a.Game;
                NetClient.Pump(() => ga.TurnPlayer.CanFire);
                // Only Ann's client believes Bob is dead, so the turn passing to him must raise a
                // cheat screen.
                ga.Players[1].Life = 0;
                ga.Fire(ga.Players[0].X + 30, 440, 1);
                NetClient.Pump(() => Cheats(ga) == 1 && ga.Players[1].CanFire);
                // Bob sends a Shoot with w set to 9, a weapon Ann's game must not accept, and this
                // must add a second cheat screen.
                b.Connection.send(new Shoot(0, 0, 9, 0, 0));
                NetClient.Pump(() => Cheats(ga) == 2);
            }
        }

        [Fact]
        public void ARoundNamingAPlayerOutOfRangeIsIgnored()
        {
            using (GameDriver g = new GameDriver())
            {
                // A Round for player 2 is dropped without being stored, while one for player 1 is
                // kept. The sender is null because no connection is involved.
                g.Game.CM_round(null, new Round(2));
                Assert.Null(g.Get<Round>("receivedRound"));
                g.Game.CM_round(null, new Round(1));
                Assert.NotNull(g.Get<Round>("receivedRound"));
            }
        }

        [Fact]
        public void ClosingTheGameWindowLeavesTheServerAndGreysThatFort()
        {
            using (ServerProcess server = new ServerProcess())
            using (NetClient a = new NetClient(server, "Ann"))
            using (NetClient b = new NetClient(server, "Bob"))
            {
                StartGame(a, b);
                GameDriver gb = b.Game;
                a.Game.Control.FindForm().Close();
                // Closing the game window takes the lobby down with it.
                Assert.True(a.Lobby.IsDisposed);
                server.WaitConsole("0:Ann: Closing connection");
                // Bob's client must grey out Ann's fort and set its life to 0 once the server
                // reports that she has left.
                NetClient.Pump(() => gb.Players[0].Color == Color.Gray);
                Assert.Equal(0, gb.Players[0].Life);
            }
        }
    }
}
