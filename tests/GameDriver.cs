using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Canon;
using ChtiCanon;
using Microsoft.DirectX;
using Rand = Shared.Rand;

namespace Tests
{
    /// <summary>
    /// Drives a game through its GameControl (a local one as Main creates it, or one a lobby
    /// opened): frame by frame, the mouse through Game.mouse in surface pixels.
    /// </summary>
    class GameDriver : IDisposable
    {
        public readonly GameControl Control;

        static GameDriver()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            CanonAudio.Initialize();
        }

        public GameDriver()
            : this(new GameControl(new Program.GameThread()))
        {
        }

        public GameDriver(GameControl control)
        {
            Control = control;
        }

        public Game Game
        {
            get { return Control.game; }
        }

        public Player[] Players
        {
            get { return Get<Player[]>("players"); }
        }

        public Player TurnPlayer
        {
            get { return Players[Get<int>("currentPlayerTurn")]; }
        }

        public T Get<T>(string field)
        {
            return Field<T>(Game, field);
        }

        public static T Field<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public List<CanonInterface.Component> Components
        {
            get { return Field<List<CanonInterface.Component>>(Get<CanonInterface.ComponentManager>("components"), "children"); }
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                Control.frame();
        }

        public void Point(float x, float y)
        {
            Game.mouse.setPosition(x / Game.screenWidth, y / Game.screenHeight);
        }

        public void Press()
        {
            Game.mouse.setDown(MouseButtons.Left);
            Game.mouse.setClick(MouseButtons.Left);
            Frames(1);
        }

        public void Release()
        {
            Game.mouse.setUp(MouseButtons.Left);
            Game.mouse.setReleased(MouseButtons.Left);
            Frames(1);
        }

        public void Click(float x, float y)
        {
            Point(x, y);
            Press();
            Release();
        }

        /// <summary>
        /// Where the world point is on screen, through the game's own camera.
        /// </summary>
        public Vector2 Screen(float x, float y)
        {
            Vector2 v = new Vector2(x, y);
            v.TransformCoordinate((Matrix)typeof(Game).GetMethod("getZoomScrollMatrix", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, null));
            return v;
        }

        public void AimAt(float x, float y)
        {
            Vector2 v = Screen(x, y);
            Point(v.X, v.Y);
            Frames(1);
        }

        /// <summary>
        /// Once physics has settled (a press does nothing before), aims at the world point,
        /// presses, holds for the given frames (99 reaches full charge and fires by itself) and
        /// releases, then runs until the shell has exploded.
        /// </summary>
        public void Fire(float x, float y, int hold)
        {
            while (Get<int>("physicsTime") > 0)
                Frames(1);
            AimAt(x, y);
            Player shooter = TurnPlayer;
            Press();
            Frames(hold);
            Release();
            while (shooter.Missile != null)
                Frames(1);
        }

        /// <summary>
        /// Seeds the game's random draws so that each of the next turn changes drops a crate or
        /// not: wind direction, wind force, the crate's chance, then its place and weapon.
        /// </summary>
        public static Random Seed(params bool[] crates)
        {
            int seed = Enumerable.Range(0, 10000).First(s =>
            {
                Random r = new Random(s);
                foreach (bool crate in crates)
                {
                    r.NextDouble();
                    r.NextDouble();
                    if (r.NextDouble() < 0.1 != crate)
                        return false;
                    if (crate)
                    {
                        r.NextDouble();
                        r.NextDouble();
                    }
                }
                return true;
            });
            typeof(Rand).GetField("random", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Random(seed));
            return new Random(seed);
        }

        public void Dispose()
        {
            Control.Dispose();
        }
    }
}
