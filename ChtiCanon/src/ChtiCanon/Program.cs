using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Shared;

namespace ChtiCanon
{
    static class Program
    {
        /// <summary>
        /// What a game window starts with. Connection is null in a local game; in a network game it
        /// holds the Game received from the server, this client's id and the last user list.
        /// </summary>
        public class GameThread
        {
            public ConnectionManager Connection;
            public Shared.Game Game;
            public int GamerId;
            public Users Users;

            /// <summary>
            /// The name of user id i in the last user list.
            /// </summary>
            public string PlayerName(int i)
            {
                foreach (User u in Users.list)
                {
                    if (u.id == i)
                        return u.name;
                }
                return null;
            }
        }

        /// <summary>
        /// With no argument a local game; with a server's IP address (and a port, 1337 when none)
        /// the lobby of a network game.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            CanonAudio.Initialize();
            if (args.Length == 0)
                Application.Run(GameWindow(new GameThread()));
            else
                Application.Run(new Lobby(new ConnectionManager(IPAddress.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 1337)));
            CanonAudio.Deinitialize();
        }

        /// <summary>
        /// A window whose 640x360 client area holds the game.
        /// </summary>
        public static Form GameWindow(GameThread gameThread)
        {
            Form window = new Form();
            window.Text = "ChtiCanon";
            window.ClientSize = new Size(Canon.Game.screenWidth, Canon.Game.screenHeight);
            window.Controls.Add(new GameControl(gameThread));
            return window;
        }
    }
}
