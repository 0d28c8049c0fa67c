/*
 * Turns lobby controls into sends on the connection and the connection's events into updates of
 * this window. Each control sends a value of its own type: the name as a string, chat as a
 * Message, the ready flag as a bool, and the start as a Start. Incoming user lists, chat lines and
 * the game are marshalled onto the window's thread. The latest user list is kept so the game
 * window can be given it along with the game.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Shared;
using Message = Shared.Message;

namespace ChtiCanon
{
    /// <summary>
    /// The lobby window: the users with their ready marks, one's name, the chat, the ready flag and
    /// the start. It opens the game window when the game arrives; closing either window closes the
    /// connection.
    /// </summary>
    class Lobby : Form
    {
        readonly ConnectionManager connection;
        /// <summary>
        /// Set only by showUsers; it stays null if the game arrives before any user list.
        /// </summary>
        Users lastUsers;

        internal readonly ListBox users = new ListBox();
        internal readonly TextBox name = new TextBox();
        internal readonly Button setName = new Button();
        internal readonly TextBox chat = new TextBox();
        internal readonly TextBox message = new TextBox();
        internal readonly Button send = new Button();
        internal readonly CheckBox ready = new CheckBox();
        internal readonly Button start = new Button();

        public Lobby(ConnectionManager connection)
        {
            this.connection = connection;
            Text = "ChtiCanon lobby";
            ClientSize = new Size(420, 290);
            add(users, 10, 10, 150, 240, null);
            add(name, 170, 10, 160, 20, "Player");
            add(setName, 340, 10, 70, 23, "Name");
            add(chat, 170, 40, 240, 180, null);
            chat.Multiline = true;
            chat.ReadOnly = true;
            add(message, 170, 230, 160, 20, null);
            add(send, 340, 230, 70, 23, "Send");
            add(ready, 10, 260, 150, 23, "Ready");
            add(start, 340, 260, 70, 23, "Start");

            setName.Click += delegate { connection.send(name.Text); };
            send.Click += delegate
            {
                connection.send(new Message(name.Text, message.Text));
                // The box is cleared right after the send call, so the text is not kept for a
                // retry.
                message.Clear();
            };
            // Fires on both checking and unchecking, so the server gets false as well as true.
            ready.CheckedChanged += delegate { connection.send(ready.Checked); };
            start.Click += delegate { connection.send(new Start()); };
        }

        void add(Control c, int x, int y, int width, int height, string text)
        {
            c.SetBounds(x, y, width, height);
            if (text != null)
                c.Text = text;
            Controls.Add(c);
        }

        /// <summary>
        /// The connection's events come on its receive thread: they are handed to this window's
        /// thread, which needs the window's handle, so they are hooked once it is loaded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            connection.users += (s, u) => BeginInvoke((Action)(() => showUsers(u)));
            connection.message += (s, m) => BeginInvoke((Action)(() => chat.AppendText(m + Environment.NewLine)));
            connection.game += (s, g) => BeginInvoke((Action)(() => startGame(g)));
        }

        void showUsers(Users u)
        {
            lastUsers = u;
            // The list is rebuilt from scratch on every update, so entries for users who have left
            // disappear.
            users.Items.Clear();
            foreach (User user in u.list)
                users.Items.Add((user.ready ? "[x] " : "[ ] ") + user.name);
        }

        void startGame(Shared.Game game)
        {
            Program.GameThread gameThread = new Program.GameThread();
            gameThread.Connection = connection;
            gameThread.Game = game;
            // The game identifies this player by the connection's ID; PlayerName looks names up in
            // lastUsers by the same kind of id.
            gameThread.GamerId = connection.ID;
            gameThread.Users = lastUsers;
            Form window = Program.GameWindow(gameThread);
            window.FormClosed += delegate { Close(); };
            // Show is not modal, so the lobby stays open underneath and keeps handling connection
            // events while the game runs.
            window.Show();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            connection.Close();
        }
    }
}
