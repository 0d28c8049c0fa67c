/*
 * Runs a TCP game server that gives each accepted client a Gamer and its own thread, and passes
 * BinaryFormatter objects between clients. The Gamer statics (player list, lobby flag, round
 * counter, current player) are shared by all threads and guarded by locking the gamers list. In
 * the lobby, names, ready flags and chat are broadcast to everyone. A Start object freezes each
 * player's seat into fixedId and switches to game mode. Every player then reports a bool each
 * round, and nextRound either picks the next living player or announces the winner, while Close
 * removes a leaving player and fixes the round bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Shared;

namespace Server
{
    class Server
    {
        static void Main(string[] args)
        {
            TcpListener server;
            int port = 0;
            try
            {
                // A missing argument makes args[0] throw and non-numeric text makes int.Parse
                // throw, so either case falls back to 1337.
                port = int.Parse(args[0]);
            }
            catch (Exception e)
            {
                port = 1337;
            }
            try
            {
                // Listens on all interfaces; if the listener cannot start, the message is printed
                // and the program exits.
                server = new TcpListener(IPAddress.Any, port);
                server.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return;
            }

            Console.WriteLine("Waiting for client...");
            // The accept loop never ends, and each client, even one that will be rejected, gets a
            // thread running listen.
            while (true)
            {
                TcpClient s = server.AcceptTcpClient();
                Gamer g = new Gamer(s);
                Thread t = new Thread(new ThreadStart(g.listen));
                t.Start();
            }
        }
    }

    class Gamer
    {
        private static int maxPlayers = 6;
        private static List<Gamer> gamers = new List<Gamer>();
        private static BinaryFormatter bf = new BinaryFormatter { Binder = new SharedTypesBinder() };
        private static bool lobby = true;
        private static bool won = false;
        /// <summary>
        /// Number of alive/dead reports received in the current round, compared against nbPlayers.
        /// </summary>
        private static int counter = 0;
        /// <summary>
        /// Index into gamers of the player whose turn it is; starting at -1 makes the first
        /// nextRound land on 0.
        /// </summary>
        private static int currentPlayer = -1;
        private static int nbPlayers = 0;
        private string name = "Player";
        private NetworkStream ns;
        private bool running = true;
        private bool ready = false;
        private bool alive = true;
        private bool playing = false;
        /// <summary>
        /// Marks that this player is already counted in counter, so Close can take the report back.
        /// </summary>
        private bool hasReported = false;
        /// <summary>
        /// Seat index frozen at game start, used in game messages because id shifts when earlier
        /// players leave.
        /// </summary>
        private int fixedId = 0;

        public Gamer(TcpClient tc)
        {
            ns = tc.GetStream();
        }

        private Users userStatus
        {
            get
            {
                Users u = new Users();

                lock (gamers)
                    foreach (Gamer g in gamers)
                    {
                        // In the lobby the live list index is sent; during a game the frozen
                        // fixedId is sent instead.
                        u.list.Add(new User(lobby ? g.id : g.fixedId, g.name, g.ready));
                    }
                return u;
            }
        }

        public void listen()
        {
            try
            {
                Console.WriteLine("New client connected");

                lock (gamers)
                {
                    if (gamers.Count < maxPlayers && lobby)
                    {
                        gamers.Add(this);
                    }
                    else
                    {
                        // A rejected client is never added, so Close finds nothing to remove and
                        // clears running; the following writes throw and the catch ends the thread
                        // without a second Close.
                        Close();
                        toConsole("User kicked, server is full or in a game");
                    }
                    // Sent under the lock, so that no broadcast to this client writes at the same time.
                    bf.Serialize(ns, id);
                }

                // Everyone, the newcomer included, receives the updated player list.
                sendToEveryOne(userStatus);

                while (running)
                {
                    object o = bf.Deserialize(ns);

                    if (lobby)
                    {
                        if (o is string)
                        {
                            toConsole("Changed name to " + o);
                            name = o.ToString();
                            sendToEveryOne(userStatus);
                        }
                        if (o is Message)
                        {
                            toConsole("Message: " + o);
                            sendToEveryOne(o);
                        }
                        else if (o is bool)
                        {
                            toConsole("Set ready status to " + o);
                            ready = (bool)o;
                            sendToEveryOne(userStatus);
                        }
                        else if (o is Close)
                        {
                            Close();
                        }
                        else if (o is Start)
                        {
                            // Any client may start the game; nbPlayers becomes the number of
                            // reports each round needs.
                            lock (gamers)
                            {
                                lobby = false;
                                foreach (Gamer g in gamers) {
                                    g.fixedId = g.id;
                                }
                                nbPlayers = gamers.Count;
                            }
                            // userStatus is built after lobby is cleared, so the Game carries
                            // fixedIds.
                            sendToEveryOne(new Game(userStatus));
                            toConsole("Started the game");
                        }
                    }
                    else
                    {
                        if (o is Close)
                        {
                            Close();
                        }
                        if (o is Message)
                        {
                            toConsole("Message: " + o);
                            sendToEveryOne(o);
                        }
                        // Each bool counts as one report; the first round only begins once every
                        // player has reported after the Game object.
                        if (o is bool)
                        {
                            toConsole("Reported its status to the server: " + o);
                            alive = (bool)o;
                            lock (gamers)
                            {
                                counter++;
                                hasReported = true;
                                // With three players, the third report makes counter 3 and calls
                                // nextRound, which resets counter to 0.
                                if (counter == nbPlayers)
                                {
                                    nextRound();
                                }
                            }
                        }
                        if (o is Angle)
                        {
                            sendToEveryOneBut(o, this);
                        }
                        if (o is Shoot)
                        {
                            toConsole("shooted");
                            playing = false;
                            sendToEveryOneBut(o, this);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // A failed read, such as a dropped connection, closes this player unless Close
                // already ran.
                toConsole(e.Message);
                if (running)
                {
                    Close();
                }
            }

        }

        private int id
        {
            get
            {
                // Gives -1 for a player not in the list, and moves down when an earlier player is
                // removed.
                return gamers.IndexOf(this);
            }
        }

        private void toConsole(string s)
        {
            Console.WriteLine(id + ":" + name + ": " + s);
        }

        /// <summary>
        /// Sent to every remaining player after a removal so each learns its new index; a failed
        /// write is ignored here.
        /// </summary>
        private void updateId()
        {
            try
            {
                bf.Serialize(ns, id);
            }
            catch (Exception)
            {
                // A client that is gone as well is closed by its own thread.
            }
        }

        private void nextRound()
        {
            Gamer winner;
            lock (gamers)
            {
                if (gameOver)
                {
                    toConsole("Game over");

                    if (!won)
                    {
                        try
                        {
                            // First throws when nobody is alive, and the catch then announces a
                            // winner with id 0 and no name.
                            winner = gamers.First(g => g.alive);
                            toConsole("Winner : " + winner.name);
                            sendToEveryOne(new User(winner.fixedId, winner.name, true));

                        }
                        catch (Exception e)
                        {
                            sendToEveryOne(new User(0, null, true));
                            toConsole("Winner : None");
                        }
                        // Keeps the winner from being announced again by later calls to nextRound.
                        won = true;
                    }
                }
                else
                {
                    counter = 0;
                    nbPlayers = gamers.Count;

                    do
                    {
                        // With four players, currentPlayer 3 and player 0 dead, this steps to 0,
                        // then to 1; the loop ends because a game that is not over has at least
                        // two living players.
                        currentPlayer = ++currentPlayer % gamers.Count;
                    }
                    while (!gamers[currentPlayer].alive);

                    toConsole("New round - Current player :" + gamers[currentPlayer].name + " ID:" + gamers[currentPlayer].fixedId);
                    gamers[currentPlayer].playing = true;

                    foreach (Gamer g in gamers)
                    {
                        g.hasReported = false;
                    }

                    sendToEveryOne(new Round(gamers[currentPlayer].fixedId));
                }
            }
        }

        private static bool gameOver
        {
            get
            {
                int c = 0;
                lock (gamers)
                {
                    foreach (Gamer g in gamers.Where(g => g.alive))
                    {
                        c++;
                    }
                }
                // The game is over when one player or none is still alive.
                return c <= 1;
            }
        }

        private void sendToEveryOne(object o)
        {
            sendToEveryOneBut(o, null);
        }

        private void sendToEveryOneBut(object o, Gamer gamer)
        {
            lock (gamers)
                foreach (Gamer g in gamers.ToList())
                {
                    try
                    {
                        if (g != gamer)
                        {
                            bf.Serialize(g.ns, o);
                        }
                    }
                    catch (Exception e)
                    {
                        g.Close();
                    }
                }
        }

        private void Close()
        {
            toConsole("Closing connection");
            lock (gamers)
            {

                // The seats after this one move down by one, so the next round still goes to the player
                // after the current one.
                if (!lobby && id >= 0 && id <= currentPlayer)
                {
                    // With seats 0 to 3, currentPlayer 2 and seat 1 leaving, currentPlayer becomes
                    // 1, so the next increment reaches old seat 3, now at index 2.
                    currentPlayer--;
                }
                // False when this player was already removed or never joined, and then the game
                // bookkeeping below is skipped.
                bool removed = gamers.Remove(this);
                foreach (Gamer g in gamers)
                {
                    g.updateId();
                }
                sendToEveryOneBut(userStatus, this);
                if (!lobby && removed)
                {
                    if (playing)
                    {
                        // The others receive a Shoot in place of the one this player had the turn
                        // for.
                        sendToEveryOneBut(new Shoot(0, 0, -1, 0, 0), this);
                        toConsole("Empty shot sent to other clients");
                    }
                    if (hasReported)
                    {
                        // Takes back this player's report so counter matches the remaining
                        // players.
                        counter--;
                    }
                    nbPlayers--;
                    if (nbPlayers == 0)
                    {
                        // With the last player gone the server returns to the lobby and clears
                        // won, so the next game can announce a winner.
                        toConsole("Server in lobby mode");
                        lobby = true;
                        won = false;
                    }
                    else if ((nbPlayers - counter) <= 1)
                    {
                        // The round advances once at most one remaining player has not reported,
                        // for example nbPlayers 3 and counter 2.
                        nextRound();
                    }

                }
                // Stops the read loop; when Close runs on another thread, closing the stream makes
                // that thread's blocked Deserialize throw, and its catch sees running false.
                running = false;
                ns.Close();
            }
        }
    }
}
