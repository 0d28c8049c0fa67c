using System;
using System.Collections.Generic;

namespace Shared {
    /// <summary>
    /// Class that generates random floats 
    /// </summary>
    public class Rand {
        /// <summary>
        /// Random float (getter)
        /// </summary>
        public static float Float { get { return (float)random.NextDouble(); } }

        /// <summary>
        /// Random integer (getter)
        /// </summary>
        public static int Weapon { get { return random.Next(3) + 1; } }

        /// <summary>
        /// Bool for if they should spawn a crate (getter)
        /// </summary>
        public static bool Crate { get { return random.Next(0, 9) < 3; } }

        /// <summary>
        /// static reference to return the same random object
        /// </summary>
        static Random random = new Random(DateTime.Now.Millisecond);

    }

    /// <summary>
    /// Object to close the server
    /// </summary>
    [Serializable]
    public class Close { }

    /// <summary>
    /// Object to tell everyone to start the game
    /// </summary>
    [Serializable]
    public class Start { }

    /// <summary>
    /// Event args that holds the angle of the cannon to sent to the server/clients
    /// </summary>
    [Serializable]
    public class Angle : EventArgs {
        /// <summary>
        /// degrees the cannon should tilt to
        /// </summary>
        public float deg;

        /// <summary>
        /// Constructor with all the needed information
        /// </summary>
        /// <param name="f">Degrees the cannon should tilt to</param>
        public Angle(float f) {
            // The value is stored as given, with no clamping or normalisation.
            deg = f;
        }
    }

    /// <summary>
    /// Event argument that hold info for after the weapon explodes
    /// </summary>
    [Serializable]
    public class Round : EventArgs {
        /// <summary>
        /// New wind for both clients
        /// </summary>
        public float windForce = Rand.Float;

        /// <summary>
        /// New angle for both clients
        /// </summary>
        public float angle = Rand.Float;

        /// <summary>
        /// Position of the create in the next round, -1 if there is no crate
        /// </summary>
        public float cratePos = Rand.Crate? Rand.Float : -1;

        /// <summary>
        /// Crate content, what type of weapon the next crate will have
        /// </summary>
        public int crateCont = Rand.Weapon;

        /// <summary>
        /// Id of the user that had the weapon
        /// </summary>
        public int player;

        /// <summary>
        /// Constructor that generates other values
        /// </summary>
        /// <param name="player">Id of the user that had the weapon</param>
        public Round(int player) {
            // Field initializers have already run before this body, so every new Round draws fresh
            // wind and angle in [0,1). cratePos is in [0,1) when Rand.Crate is true (3 of the 9
            // values from Next(0,9)) and -1 otherwise. crateCont, from 1 to 3, is drawn even when
            // there is no crate.
            this.player = player;
        }
    }

    /// <summary>
    /// Event argument of messages with their content and sender
    /// </summary>
    [Serializable]
    public class Message : EventArgs {
        /// <summary>
        /// Person that sent the message
        /// </summary>
        public string from;

        /// <summary>
        /// Content of the message
        /// </summary>
        public string content;

        /// <summary>
        /// Constructor for the message
        /// </summary>
        /// <param name="f">Sender of the message</param>
        /// <param name="c">Content of the message</param>
        public Message(string f, string c) {
            from = f;
            content = c;
        }

        /// <summary>
        /// Overriden ToString of the message, so it can be printed into the console
        /// </summary>
        /// <returns>Sender, ":" and content</returns>
        public override string ToString() {
            // A null sender or content is concatenated as an empty string, so this never throws on
            // null fields.
            return from + ": " + content;
        }
    }

    /// <summary>
    /// Event argument that holds all the needed information to fire the cannonball
    /// </summary>
    [Serializable]
    public class Shoot : EventArgs {
        /// <summary>
        /// Position X
        /// </summary>
        public float x;

        /// <summary>
        /// Position Y
        /// </summary>
        public float y;

        /// <summary>
        /// Weapon
        /// </summary>
        public int w;

        /// <summary>
        /// Angle (-180 - 180)
        /// </summary>
        public float angle;

        /// <summary>
        /// Strength of impulse
        /// </summary>
        public float strength;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x">Position X </param>
        /// <param name="y">Position Y</param>
        /// <param name="w">Weapon</param>
        /// <param name="a">Angle</param>
        /// <param name="s">Strenght</param>
        public Shoot(float x, float y, int w, float a, float s) {
            // Values are stored unchanged. The range of angle given in the field comment is not
            // enforced here.
            this.x = x;
            this.y = y;
            this.w = w;
            // Parameter s is stored in strength and a in angle, so the assignment order here
            // differs from the parameter order.
            this.strength = s;
            this.angle = a;
        }
    }

    /// <summary>
    /// Event argument that generates the spawn position of the users and the map
    /// </summary>
    [Serializable]
    public class Game : EventArgs {
        /// <summary>
        /// The position for the users sorted by the id
        /// </summary>
        public int[] pos;

        /// <summary>
        /// The new map that is going to be loaded
        /// </summary>
        public int map = new Random().Next(4);

        /// <summary>
        /// Constructor that takes in the users and generates the positions randomly
        /// </summary>
        /// <param name="u">Users instances containing all users</param>
        public Game(Users u) {
            // The seed is only DateTime.Now.Millisecond, a value from 0 to 999, so two Game
            // objects built within the same millisecond get identical positions. The map field is
            // drawn from its own unseeded Random, not from this one.
            Random random = new Random(DateTime.Now.Millisecond);

            // one of the six map positions is assigned to each user
            pos = new int[u.list.Count];
            // List of the max positions
            List<int> list = new List<int>(6);

            // Adding of all the positions
            for (int i = 0; i < 6; i++) {
                // The six candidate positions are 0 to 5, matching the capacity given to the list.
                list.Add(i);
            }

            // Deleting from positions list and filling the pos array
            for (int i = 0; i < u.list.Count; i++) {
                // Each draw picks an index below the remaining count and then removes it, so no
                // two users share a spawn position. This assumes at most six users: a seventh
                // would find the list empty and list[0] would throw.
                int n = random.Next(list.Count);
                // pos[i] belongs to u.list[i], so it follows the order of the list rather than the
                // value of id. For example, with two users, Next(6) returning 4 gives pos[0] = 4
                // and leaves {0,1,2,3,5}; Next(5) returning 4 then gives pos[1] = 5.
                pos[i] = list[n];
                // Removing the used index keeps the remaining choices unique for the next user.
                list.RemoveAt(n);
            }
        }
    }

    /// <summary>
    /// Event argument that holds the list of users after the other one joins the room
    /// </summary>
    [Serializable]
    public class Users : EventArgs {
        /// <summary>
        /// List of all the users in the room
        /// </summary>
        public List<User> list = new List<User>() { };
    }

    /// <summary>
    /// Event argument that holds the user info that joined the room
    /// </summary>
    [Serializable]
    public class User : EventArgs {
        /// <summary>
        /// Name of the user
        /// </summary>
        public string name;

        /// <summary>
        /// If the user is ready or not
        /// </summary>
        public bool ready;

        /// <summary>
        /// Identifier of the user
        /// </summary>
        public int id;

        /// <summary>
        /// Constructor ot the user event
        /// </summary>
        /// <param name="i">Identifier for the user</param>
        /// <param name="n">Name of the user</param>
        /// <param name="r">If the user is ready</param>
        public User(int i, string n, bool r) {
            // Nothing here checks that the id is unique among the users in the room.
            id = i;
            name = n;
            // Callers must send a new User or Users object to change the ready state on the other
            // side.
            ready = r;
        }
    }
}
