using System;
using System.Drawing;
using System.Windows.Forms;
using Canon;
using Microsoft.DirectX.Direct3D;

namespace ChtiCanon
{
    /// <summary>
    /// The game surface: creates the Direct3D device and the Game on it, runs about 60 frames a
    /// second once shown, and feeds the window's mouse into Game.mouse.
    /// </summary>
    class GameControl : UserControl
    {
        public readonly Program.GameThread GameThread;
        internal readonly Game game;
        readonly System.Windows.Forms.Timer frames = new System.Windows.Forms.Timer();

        public GameControl(Program.GameThread gameThread)
        {
            GameThread = gameThread;
            Size = new Size(Game.screenWidth, Game.screenHeight);
            Dock = DockStyle.Fill;
            PresentParameters pp = new PresentParameters();
            pp.Windowed = true;
            pp.SwapEffect = SwapEffect.Discard;
            game = new Game(new Device(0, DeviceType.Hardware, this, CreateFlags.SoftwareVertexProcessing, pp), this);
            // About 60 frames a second: timers tick in steps of about 15 ms.
            frames.Interval = 15;
            frames.Tick += delegate { frame(); };
            Disposed += delegate { frames.Dispose(); };
        }

        /// <summary>
        /// One frame: audio, the game's logic, then its drawing.
        /// </summary>
        public void frame()
        {
            CanonAudio.Update();
            game.handle();
            Game.Drawer.beginScene();
            game.draw();
            Game.Drawer.endScene();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            frames.Start();
        }

        /// <summary>
        /// MouseState knows the left, right and middle buttons only.
        /// </summary>
        static bool known(MouseButtons button)
        {
            return button == MouseButtons.Left || button == MouseButtons.Right || button == MouseButtons.Middle;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            game.mouse.setPosition(e.X / (float)Width, e.Y / (float)Height);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (known(e.Button))
            {
                game.mouse.setDown(e.Button);
                game.mouse.setClick(e.Button);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (known(e.Button))
            {
                game.mouse.setUp(e.Button);
                game.mouse.setReleased(e.Button);
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (known(e.Button))
                game.mouse.setDoubleClick(e.Button);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            game.mouse.setLeft();
        }
    }
}
