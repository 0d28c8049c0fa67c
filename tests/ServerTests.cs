/*
 * Tests the server's protocol with raw Wire clients and no windows. They cover lobby ids and user
 * lists, renames, ready flags and chat, the six-client limit, a game's setup, rounds, relayed
 * angles and shots, the winner, and what happens when clients leave or send a type the server
 * rejects. Join connects clients one at a time, and ListIs and Wire.Next skip messages until the
 * expected one arrives, so the tests depend on what the server sends rather than exactly when.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared;
using Xunit;

namespace Tests
{
    public class ServerTests
    {
        static string Names(Users u)
        {
            // Each user becomes its id, its name and "!" when ready, e.g. "0Ann,1Player!".
            return string.Join(",", u.list.Select(x => x.id + x.name + (x.ready ? "!" : "")));
        }

        /// <summary>
        /// Connects one more client and waits until it is listed, so that joins never overlap.
        /// </summary>
        static Wire Join(ServerProcess server, int id)
        {
            Wire w = new Wire(server);
            // The first object the server sends to a new client is its id, as an int.
            Assert.Equal(id, w.Read());
            // Waiting for a list of id + 1 users means this client is listed before the next Join
            // starts, so ids come out in order: 0, 1, 2.
            while (w.Next<Users>().list.Count != id + 1) { }
            return w;
        }

        /// <summary>
        /// Reads user lists until one reads as expected.
        /// </summary>
        static void ListIs(Wire w, string expected)
        {
            // Lists are read until one matches. If none does, the 10 s read timeout throws and
            // fails the test.
            while (Names(w.Next<Users>()) != expected) { }
        }

        [Fact]
        public void LobbyGivesIdsListsRenamesReadyAndChat()
        {
            using (ServerProcess server = new ServerProcess())
            using (Wire a = Join(server, 0))
            using (Wire b = Join(server, 1))
            {
                // New users are named Player until they send a name.
                ListIs(a, "0Player,1Player");
                // A bare string renames the sender, and a bare bool sets its ready flag.
                a.Send("Ann");
                ListIs(b, "0Ann,1Player");
                b.Send(true);
                ListIs(a, "0Ann,1Player!");
                b.Send(new Message("Bob", "hi"));
                // Chat goes back to every client, the sender included.
                Assert.Equal("Bob: hi", a.Next<Message>().ToString());
                Assert.Equal("Bob: hi", b.Next<Message>().ToString());
            }
        }

        [Fact]
        public void SeventhClientAndLateComerAreTurnedAway()
        {
            using (ServerProcess server = new ServerProcess())
            {
                List<Wire> six = Enumerable.Range(0, 6).Select(i => Join(server, i)).ToList();
                using (Wire seventh = new Wire(server))
                    Assert.True(seventh.Closed());
                server.WaitConsole("User kicked, server is full or in a game");
                six[0].Send(new Start());
                // Game.pos has one entry per player, six here.
                Assert.Equal(6, six[5].Next<Game>().pos.Length);
                using (Wire late = new Wire(server))
                    Assert.True(late.Closed());
                six.ForEach(w => w.Dispose());
            }
        }

        [Fact]
        public void GameRoundsAngleShootAndWinner()
        {
            using (ServerProcess server = new ServerProcess())
            using (Wire a = Join(server, 0))
            using (Wire b = Join(server, 1))
            {
                a.Send("Ann");
                ListIs(b, "0Ann,1Player");
                b.Send(new Start());
                Game ga = a.Next<Game>(), gb = b.Next<Game>();
                Assert.Equal(ga.pos, gb.pos);
                Assert.Equal(ga.map, gb.map);
                Assert.InRange(ga.map, 0, 3);
                // Both players get the same slots and map, and no two players share a slot.
                Assert.NotEqual(ga.pos[0], ga.pos[1]);

                // After both clients send true, the server sends the first Round, for player 0.
                a.Send(true);
                b.Send(true);
                Assert.Equal(0, a.Next<Round>().player);
                Assert.Equal(0, b.Next<Round>().player);

                // Angle and Shoot sent by the player whose turn it is reach the other client
                // unchanged.
                a.Send(new Angle(1.5f));
                Assert.Equal(1.5f, b.Next<Angle>().deg);
                a.Send(new Shoot(1, 2, 3, 4, 5));
                Shoot s = b.Next<Shoot>();
                Assert.Equal(new float[] { 1, 2, 3, 4, 5 }, new float[] { s.x, s.y, s.w, s.angle, s.strength });

                // With Ann sending true and Bob false, the server announces Ann as winner to both
                // clients, with her User and id 0.
                a.Send(true);
                b.Send(false);
                User winner = a.Next<User>();
                Assert.Equal("Ann", winner.name);
                Assert.Equal(0, winner.id);
                Assert.Equal("Ann", b.Next<User>().name);
                server.WaitConsole("Winner : Ann");
            }
        }

        [Fact]
        public void LobbyLeaverGivesNewIdsAndList()
        {
            using (ServerProcess server = new ServerProcess())
            using (Wire a = Join(server, 0))
            using (Wire b = Join(server, 1))
            using (Wire c = Join(server, 2))
            {
                b.Send(new Close());
                // c moves down from id 2 to 1 and is sent its new id. a, whose seat is below the
                // leaver's, is sent its unchanged id 0.
                Assert.Equal(1, c.Next<int>());
                ListIs(c, "0Player,1Player");
                Assert.Equal(0, a.Next<int>());
            }
        }

        [Fact]
        public void ShooterLeavingSendsEmptyShotThenLobbyAgain()
        {
            using (ServerProcess server = new ServerProcess())
            {
                Wire a = Join(server, 0), b = Join(server, 1), c = Join(server, 2);
                a.Send(new Start());
                foreach (Wire w in new[] { a, b, c })
                {
                    w.Next<Game>();
                    w.Send(true);
                }
                Assert.Equal(0, b.Next<Round>().player);
                a.Send(new Close());
                // The remaining players get a Shoot with w set to -1 in place of the leaver's
                // shot.
                Assert.Equal(-1, b.Next<Shoot>().w);
                Assert.Equal(-1, c.Next<Shoot>().w);
                b.Send(true);
                c.Send(true);
                // The seats moved down, and the turn goes to the one after the shooter.
                Assert.Equal(1, b.Next<Round>().player);
                b.Dispose();
                c.Dispose();
                server.WaitConsole("Server in lobby mode");
                // A new client is let in again, first and alone in the list.
                Join(server, 0).Dispose();
            }
        }

        [Fact]
        public void TypeOutsideSharedClosesThatClient()
        {
            using (ServerProcess server = new ServerProcess())
            using (Wire a = Join(server, 0))
            using (Wire b = Join(server, 1))
            {
                // System.Version is not one of the Shared classes the server accepts.
                b.Send(new Version(1, 2));
                Assert.True(b.Closed());
                // The rejected client is dropped from the list the other clients see.
                ListIs(a, "0Player");
                server.WaitConsole("Type not allowed: System.Version");
            }
        }
    }
}
