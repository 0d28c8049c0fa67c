/*
 * Widgets for the game's screen overlay (buttons, a wind gauge, player stats, a gun picker and end
 * screens) all derive from Component, which gets handle() once per step for input and animation
 * and draw() for output. Component positions are pixels, while MouseState stores the cursor as a
 * fraction of the game size and scales it to pixels on demand. Containers hold children at
 * positions relative to themselves: handle() shifts the shared MouseState into local space and
 * draw() shifts each child's pos, undoing both afterwards. MouseState shows clicks and releases
 * for a single step, so its own handle() must keep running alongside the components.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using System.Windows.Forms;
using CanonGfx;

namespace Canon {
    class CanonInterface {

        
        /// <summary>
        /// Base for every widget, with pos and size in pixels; the bool from handle() is ORed up
        /// through containers to say whether the mouse is engaged anywhere.
        /// </summary>
        public abstract class Component {
            public Vector2 pos;
            public Vector2 size;

            public abstract bool handle(MouseState mouse);
            public abstract void draw();

            /// <summary>
            /// Pixel hit test with inclusive edges: a 50x30 box at (10,10) accepts x 10..60 and y
            /// 10..40. Inside a Container the cursor has already been shifted by the container's
            /// pos, so pos here is relative.
            /// </summary>
            public bool inMe(MouseState mouse) {
                return mouse.AbsolutePosition.X >= pos.X && mouse.AbsolutePosition.Y >= pos.Y
                    && mouse.AbsolutePosition.X <= pos.X + size.X && mouse.AbsolutePosition.Y <= pos.Y + size.Y;
            }
        }

        public class Container : Component {
            protected List<Component> children = new List<Component>();
            public void add(Component g) {
                children.Add(g);
            }

            /// <summary>
            /// Moves the cursor into local coordinates, lets every child react, then restores the
            /// saved position so siblings and parents see it unchanged. The |= does not
            /// short-circuit, so children after an engaged one still step their animations.
            /// </summary>
            public override bool handle(MouseState mouse) {
                bool ret = false;
                Vector2 initialMousePosition = mouse.addToPosition(-this.pos.X, -this.pos.Y);
                for (int i = 0; i < children.Count; i++) {
                    ret |= children[i].handle(mouse);
                }
                mouse.Position = initialMousePosition;
                return ret;
            }

            /// <summary>
            /// Each child's relative pos is turned into absolute pixels only for its own draw call
            /// and then restored, so nested containers add up their offsets: a child at (64,0) in a
            /// container at (384,60) draws at (448,60).
            /// </summary>
            public override void draw() {
                for (int i = 0; i < children.Count; i++) {
                    Component g = children[i];
                    Vector2 initialPos = g.pos;
                    g.pos += pos;
                    g.draw();
                    g.pos = initialPos;

                }
            }
        }

        /// <summary>
        /// Cursor and button state, filled in by the set* methods and polled through the is*
        /// methods; the three slots are Left, Right and Middle.
        /// </summary>
        public class MouseState {

            private const int nbButtons = 3;
            private bool[] buttonDown = new bool[nbButtons];
            /// <summary>
            /// Click, release and double-click counters are set to 2 by an event and decremented by
            /// handle(); an event reads as true only while its counter is 1, which is the single
            /// step after the next handle() call.
            /// </summary>
            private int[] buttonReleased = new int[nbButtons];
            private int[] buttonClick = new int[nbButtons];
            private int[] buttonDoubleClick = new int[nbButtons];
            /// <summary>
            /// True from setLeft until the next setPosition.
            /// </summary>
            private bool left;
            private Vector2 position;

            public Vector2 Position
            {
                get { return position; }
                set { position = value; }
            }

            public Vector2 AbsolutePosition
            {
                get
                {
                    return new Vector2(position.X * Game.gameWidth, position.Y * Game.gameHeight);
                }
            }

            /// <summary>
            /// Ages pending events: 2 becomes 1 (visible), 1 becomes 0 (gone), and 0 stays 0, so no
            /// event repeats. Two calls with no component update between them would hide an event
            /// completely.
            /// </summary>
            public void handle() {
                for (int i = 0; i < nbButtons; i++) {
                    if (buttonClick[i] > 0)
                        buttonClick[i]--;
                    if (buttonReleased[i] > 0)
                        buttonReleased[i]--;
                    if (buttonDoubleClick[i] > 0)
                        buttonDoubleClick[i]--;
                }
            }

            /// <summary>
            /// Maps the cursor into the space of a drawing matrix: the fraction becomes pixels,
            /// goes through the inverse of m, and becomes a fraction again. Under a pure 2x scale,
            /// a cursor at pixel (200,100) maps to (100,50).
            /// </summary>
            public Vector2 transformed(Matrix m) {
                Vector2 pos = position;
                pos.X *= Game.gameWidth;
                pos.Y *= Game.gameHeight;
                pos.TransformCoordinate(Matrix.Invert(m));
                pos.X /= Game.gameWidth;
                pos.Y /= Game.gameHeight;
                return pos;
            }

            /// <summary>
            /// The offsets are pixels and are divided by the game size before being added; the old
            /// position is returned so the caller can restore it, as Container.handle does.
            /// </summary>
            public Vector2 addToPosition(float x, float y) {
                Vector2 initialMousePosition = position;
                position.X += x / Game.gameWidth;
                position.Y += y / Game.gameHeight;
                return initialMousePosition;
            }

            /// <summary>
            /// Any button other than the three tracked ones yields -1, and the array access in the
            /// set* and is* methods then throws IndexOutOfRangeException.
            /// </summary>
            private static int buttonNo(MouseButtons b) {
                if (b == MouseButtons.Left)
                    return 0;
                if (b == MouseButtons.Right)
                    return 1;
                if (b == MouseButtons.Middle)
                    return 2;
                return -1;
            }

            /// <summary>
            /// Takes fractions of the game size, not pixels, and marks the cursor as back on
            /// screen.
            /// </summary>
            public void setPosition(float x, float y) {
                position.X = x;
                position.Y = y;
                left = false;
            }

            public void setClick(MouseButtons button) {
                buttonClick[buttonNo(button)] = 2;
            }

            public void setDoubleClick(MouseButtons button) {
                buttonDoubleClick[buttonNo(button)] = 2;
            }

            public void setDown(MouseButtons button) {
                buttonDown[buttonNo(button)] = true;
            }
            public void setUp(MouseButtons button) {
                buttonDown[buttonNo(button)] = false;
            }

            public void setReleased(MouseButtons button) {
                buttonReleased[buttonNo(button)] = 2;
            }

            /// <summary>
            /// Compares with exactly 1, so a click whose counter is still 2 is not visible yet, and
            /// one already aged to 0 is gone.
            /// </summary>
            public bool isClicked(MouseButtons button) {
                return buttonClick[buttonNo(button)] == 1;
            }

            public bool isDoubleClicked(MouseButtons button) {
                return buttonDoubleClick[buttonNo(button)] == 1;
            }
            public bool isDown(MouseButtons button) {
                return buttonDown[buttonNo(button)];
            }
            public bool isReleased(MouseButtons button) {
                return buttonReleased[buttonNo(button)] == 1;
            }

            public bool isInScreen() {
                return !left;
            }
            /// <summary>
            /// Parks the cursor far outside the screen (-1000 times the game size in pixels) so
            /// every inMe test fails while it is away; button states stay untouched.
            /// </summary>
            public void setLeft() {
                position = new Vector2(-1000, -1000);
                left = true;
            }
        }
        
        /// <summary>
        /// Adds nothing to Container.
        /// </summary>
        public class ComponentManager : Container
        {

        }

        /// <summary>
        /// A click needs a press that starts inside the button and a release that also lands inside
        /// it.
        /// </summary>
        public abstract class Button : Component {
            protected bool highlighted;
            protected bool down;


            public abstract void onClick(MouseButtons button);

            public Button(Vector2 pos, Vector2 size) {
                this.pos = pos;
                this.size = size;
            }

            /// <summary>
            /// Dragging out and back in before releasing still clicks, because down persists while
            /// the left button is held. The release test comes before down is cleared; reversed,
            /// down would already be false in every step where the button is up, and onClick could
            /// not fire. Returns true while hovered or while a press that began here is held, even
            /// with the cursor outside.
            /// </summary>
            public override bool handle(MouseState msstate) {
                this.highlighted = this.inMe(msstate);
                if (msstate.isClicked(MouseButtons.Left) && this.highlighted) {
                    this.down = true;
                    onDown(MouseButtons.Left);
                }

                if (msstate.isReleased(MouseButtons.Left) && this.down && this.highlighted) {
                    this.onClick(MouseButtons.Left);
                }
                if (!msstate.isDown(MouseButtons.Left)) {
                    this.down = false;
                }
                return this.highlighted || this.down;
            }

            /// <summary>
            /// Called once when a press starts inside, before any release.
            /// </summary>
            public virtual void onDown(MouseButtons button) { }
        }

        public class ChromeButton : Button {
            /// <summary>
            /// One texture shared by all instances and loaded by the first constructor, so
            /// Game.Drawer must exist before the first button is built.
            /// </summary>
            private static Image img;
            public ChromeButton(Vector2 pos, Vector2 size)
                : base(pos, size) {
                if (img == null) {
                    img = Game.Drawer.createImage("button.png");
                }
            }

            /// <summary>
            /// Picks an 80x49 frame from a vertical strip spaced 50 pixels apart: row 0 normal, y
            /// 50 hovered, y 100 hovered and pressed. A press dragged outside shows the normal
            /// frame.
            /// </summary>
            public override void draw() {
                if (this.highlighted && this.down) {
                    img.setSourceRectPixels(new Rectangle(0, 50 * 2 + 0.5f, 80, 49));
                } else if (this.highlighted) {
                    img.setSourceRectPixels(new Rectangle(0, 50 + 0.5f, 80, 49));
                } else {
                    img.setSourceRectPixels(new Rectangle(0, 0 + 0.5f, 80, 49));
                }
                img.setPosition(this.pos.X, this.pos.Y);
                img.setScale(size.X, size.Y);
                Game.Drawer.drawImage(img);
            }

            /// <summary>
            /// Does nothing; the subclasses supply the action.
            /// </summary>
            public override void onClick(MouseButtons button) {
            }
        }

        /// <summary>
        /// Button whose pictogram scale animates with hover and press, while the background part is
        /// drawn unscaled.
        /// </summary>
        public abstract class GrowingPictogramButton : Button {
            private VectorPositionInterpolator scale = new VectorPositionInterpolator(1, 1, 0.3f);
            private float minSize;
            private float bigSize;
            private float maxSize;

            public GrowingPictogramButton(Vector2 pos, Vector2 size, float minSize, float bigSize, float maxSize)
                : base(pos, size) {
                this.minSize = minSize;
                this.bigSize = bigSize;
                this.maxSize = maxSize;
            }

            /// <summary>
            /// Compares the state from the previous step to choose a target scale. Entering the
            /// button aims for maxSize; pressing aims for minSize; once the scale is within 0.1 of
            /// maxSize, or in the step a press ends, it settles at bigSize; leaving returns to 1.
            /// For GunButton this gives a pop to 1.6 on hover, a rest at 1.25, a squeeze to 0.9
            /// while pressed and 1.25 after release.
            /// </summary>
            public override bool handle(MouseState mouse) {
                bool wasHighlightedAtPreviousStep = highlighted;
                bool wasDownAtPreviousStep = down;
                bool ret = base.handle(mouse);
                bool wasReleasedAtThisStep = wasDownAtPreviousStep && !down;
                if (highlighted && !wasHighlightedAtPreviousStep && !down) {
                    scale.Dest = new Vector2(maxSize, maxSize);
                } else if (highlighted && down) {
                    scale.Dest = new Vector2(minSize, minSize);
                } else if (highlighted && ((Math.Abs(scale.X - maxSize) < 0.1f) || wasReleasedAtThisStep)) {
                    scale.Dest = new Vector2(bigSize, bigSize);
                } else if (!highlighted) {
                    scale.Dest = new Vector2(1, 1);
                }
                scale.handle();
                return ret;
            }

            protected virtual void drawBack() { }
            protected virtual void drawPicto() { }

            /// <summary>
            /// The background is drawn at pos unscaled. The pictogram is shifted by
            /// -size/2*(scale-1) before scaling so it grows around the button centre: with size 64
            /// and scale 1.5 the shift is -16, and the scaled 96-pixel area spans -16..80, centred
            /// on 32. The saved matrix is restored after each part so later drawing is unaffected.
            /// </summary>
            public override void draw() {
                Matrix m = Game.Drawer.CurrentMatrix;
                Game.Drawer.moveScreen(this.pos.X, this.pos.Y);
                this.drawBack();
                Game.Drawer.CurrentMatrix = m;
                Game.Drawer.moveScreen(this.pos.X, this.pos.Y);
                Game.Drawer.moveScreen(-(size.X) / 2 * (scale.X - 1), -(size.Y) / 2 * (scale.Y - 1));
                Game.Drawer.scaleScreen(scale.X, scale.Y);
                this.drawPicto();
                Game.Drawer.CurrentMatrix = m;
            }

        }

        /// <summary>
        /// Chrome button, 50x30 by default, with a 32x32 icon taken from row index of a strip (y =
        /// 32*index). Its static img is separate from ChromeButton's, so both textures are loaded.
        /// </summary>
        public class GameActionButton : ChromeButton {
            protected Game g;
            private static Image img;
            protected int index;
            public GameActionButton(Game g, Vector2 pos, int index)
                : base(pos, new Vector2(50, 30)) {
                this.g = g;
                this.index = index;
                if (img == null) {
                    img = Game.Drawer.createImage("icoAction.png");
                }
                img.setScale(32, 32);
            }

            /// <summary>
            /// Draws the chrome first, then the centred icon; for 50x30 the icon offsets are
            /// (9,-1), so it overhangs the chrome by one pixel at top and bottom.
            /// </summary>
            public override void draw() {
                base.draw();
                img.setSourceRectPixels(new Rectangle(0, 32 * index, 32, 32));
                img.setPosition(pos.X + (size.X - 32) / 2, pos.Y + (size.Y - 32) / 2);
                Game.Drawer.drawImage(img);
            }
        }
        
        public class ZoomButton : GameActionButton {
            public ZoomButton(Game g, Vector2 pos)
                : base(g, pos, 0) {
            }

            public override void onClick(MouseButtons button) {
                this.g.zoomButtonPressed();
            }
        }

        public class PlayerPanelButton : GameActionButton {
            public PlayerPanelButton(Game g, Vector2 pos)
                : base(g, pos, 2) {
                    // Set after the base constructor, so the hit box and chrome are 24x16 while
                    // the icon stays 32x32, centred at offsets (-4,-8).
                    size = new Vector2(24, 16);
            }

            public override void onClick(MouseButtons button) {
                this.g.playerPanelButtonPressed();
            }
        }

        public class GunListButton : GameActionButton {
            public GunListButton(Game g, Vector2 pos)
                : base(g, pos, 1) {
            }

            public override void onClick(MouseButtons button) {
                this.g.gunListButtonPressed();
            }
        }

        public class WindIndicator : Component {
            private static Image img;
            private static Image fleche;

            /// <summary>
            /// handle() steps both values toward their Dest, and SetUp only changes those targets,
            /// so the arrow eases into a new wind rather than jumping.
            /// </summary>
            public FloatPositionInterpolator Angle = new FloatPositionInterpolator(0, 0.05f);
            public FloatPositionInterpolator Force = new FloatPositionInterpolator(0, 0.1f);

            public WindIndicator(Vector2 pos) {
                this.pos = pos;
                this.size = new Vector2(48, 48);
                if (img == null) {
                    img = Game.Drawer.createImage("windcircle.png");
                    fleche = Game.Drawer.createImage("fleche.png", 48, 48);
                }
            }

            /// <summary>
            /// Runs through three bands: below 0.4 from blue (0,128,255) to green (0,192,0); up to
            /// 0.7 red and green rise to yellow (255,255,0); above that green falls to red at 1.0.
            /// At 0.55 the middle band gives (127,223,0). Force must stay within 0 to 1, otherwise
            /// a channel leaves 0..255 and Color.FromArgb throws.
            /// </summary>
            private System.Drawing.Color colorFromForce(float force) {
                if (force < 0.4f) {
                    return System.Drawing.Color.FromArgb(0, 128 + (int)(force * 64f / 0.4f),
                        255 - (int)(force * 255f / 0.4f));
                } else {
                    if (force < 0.7f) {
                        force -= 0.4f;
                        return System.Drawing.Color.FromArgb((int)(force * 255f / 0.3f),
                            192 + (int)(force * 63f / 0.3f), 0);
                    } else {
                        force -= 0.7f;
                        return System.Drawing.Color.FromArgb(255, 255 - (int)(force * 255f / 0.3f), 0);
                    }
                }
            }

            public override void draw() {
                img.setPosition(pos.X, pos.Y);
                Game.Drawer.drawImage(img);
                fleche.setPosition(pos.X, pos.Y);
                fleche.Angle = this.Angle.Current;
                fleche.Color = this.colorFromForce(Force.Current);
                Game.Drawer.drawImage(fleche);
            }

            /// <summary>
            /// Steps the eased angle and force, then reports hover only.
            /// </summary>
            public override bool handle(MouseState mouse) {
                Angle.handle();
                Force.handle();
                return this.inMe(mouse);
            }

            public void SetUp(float windDirection, float windForce) {
                Angle.Dest = windDirection;
                Force.Dest = windForce;
            }
        }

        public class PlayerStatIndicator : Component {
            /// <summary>
            /// Eases pos.X toward -80 while EnhancedView is on and back to 0 otherwise.
            /// </summary>
            FloatPositionInterpolator leftpos = new FloatPositionInterpolator(0, 0.2f);
            private Player[] p;
            private Game g;
            private static Image img;
            public bool EnhancedView;

            public PlayerStatIndicator(Game game, Player[] players) {
                this.p = players;
                pos.Y = 96;
                this.g = game;
                if (img == null) {
                    img = Game.Drawer.createImage("statbar.png");
                }
            }

            /// <summary>
            /// One 16-pixel row per player, starting at pos.Y 96.
            /// </summary>
            public override void draw() {
                this.g.setClipping((int)pos.X, (int)pos.Y, 75, p.Length * 16);
                for (int j = 0; j < p.Length; j++) {
                    // & binds tighter than |, so the player colour keeps its RGB and its alpha is
                    // replaced with 0xe0.
                    img.Color = System.Drawing.Color.FromArgb(unchecked((int)(0xe0000000)) | p[j].Color.ToArgb() & 0xffffff);
                    img.setPosition(pos.X - 23, pos.Y + 16 * j);
                    Game.Drawer.drawImage(img);
                    // The scissor test is on only around the name, so long names are cut to the
                    // 75-pixel area given to setClipping, while the life value beside it is not
                    // clipped.
                    Game.Drawer.dev.RenderState.ScissorTestEnable = true;
                    Game.Drawer.drawText(Game.fontSmall, (int)pos.X, ((int)pos.Y) + j * 16 + 2, p[j].Name, System.Drawing.Color.Black);
                    Game.Drawer.dev.RenderState.ScissorTestEnable = false;

                    // Life is right-aligned at about 7 pixels per digit: "5" moves 14 pixels
                    // right, "100" does not move.
                    string s = p[j].Life.ToString();
                    Game.Drawer.drawText(Game.fontSmall, (int)pos.X + 80 + (3 - s.Length) * 7, ((int)pos.Y) + j * 16 + 2, p[j].Life.ToString(), System.Drawing.Color.Black);
                }
            }

            /// <summary>
            /// Only slides the panel; it never claims the mouse.
            /// </summary>
            public override bool handle(MouseState mouse) {
                leftpos.Dest = this.EnhancedView ? -80 : 0;
                leftpos.handle();
                pos.X = leftpos.Current;
                return false;
            }
        }
        
        public class GunButton : GrowingPictogramButton {
            private const int gunItemWidth = 32;
            private const int gunItemHeight = 32;
            private const int textItemWidth = 64;
            private const int textItemHeight = 16;
        
            private static Image img;
            private static Image text;

            private int index;
            private GunPanel parent;

            /// <summary>
            /// 64x64 buttons scaling to 0.9 when pressed, 1.25 at rest and 1.6 at the hover peak.
            /// The shared images load once, and setScale is reapplied on each construction with the
            /// same values.
            /// </summary>
            public GunButton(GunPanel parent, Vector2 pos, int buttonIndex)
                : base(pos, new Vector2(64, 64), 0.9f, 1.25f, 1.6f) {
                index = buttonIndex;
                this.parent = parent;
                if (img == null) {
                    img = Game.Drawer.createImage("icoGun.png");
                    text = Game.Drawer.createImage("txtGun.png");
                }
                img.setScale(gunItemWidth, gunItemHeight);
                text.setScale(textItemWidth, textItemHeight);
            }

            /// <summary>
            /// Selection already changed on press in onDown, so the red marker moves at once; the
            /// release inside only asks the panel to close, which Open can refuse.
            /// </summary>
            public override void onClick(MouseButtons button) {
                parent.Open = false;
            }

            public override void onDown(MouseButtons button) {
                parent.SelectedGun = this.index;
            }

            /// <summary>
            /// Coordinates are local to the button because the base draw has moved the screen to
            /// pos; the label row matches the gun index.
            /// </summary>
            protected override void drawBack() {
                text.setSourceRectPixels(new Rectangle(0, index * textItemHeight, textItemWidth, textItemHeight));
                text.setPosition(0, 44);
                Game.Drawer.drawImage(text);
                // Gun 0 shows no count; the others show the player's GunCount entry, such as "3x".
                if (index > 0) {
                    Game.Drawer.drawText(Game.fontVerySmall, 4, 3, parent.Player.GunCount[index] + "x", System.Drawing.Color.White);
                }
            }

            /// <summary>
            /// Tinted grey while pressed; the offsets (64-32)/2 = 16 across and (64-32-4)/2 = 14
            /// down place the icon two pixels above centre, clear of the label at y 44.
            /// </summary>
            protected override void drawPicto() {
                img.Color = (this.down && this.highlighted) ? System.Drawing.Color.FromArgb(192, 192, 192) : System.Drawing.Color.White;
                img.setSourceRectPixels(new Rectangle(0, index * gunItemHeight, gunItemWidth, gunItemHeight));
                img.setPosition((size.X - gunItemWidth) / 2, (size.Y - gunItemHeight - 4) / 2);
                Game.Drawer.drawImage(img);
            }

        }

        /// <summary>
        /// Strip of four 64-pixel gun buttons that slides in from the right edge, with a
        /// translucent red marker under the player's selected gun.
        /// </summary>
        public class GunPanel : Container {
            private bool gunPanelOpen;
            public Player Player;
            /// <summary>
            /// Reads and writes straight through to Player, which must be set before any handle or
            /// draw.
            /// </summary>
            public int SelectedGun {
                get { return this.Player.SelectedGun; }
                set {
                    this.Player.SelectedGun = value;
                }
            }

            /// <summary>
            /// The player can veto closing: while CanCloseGunPanel is false the panel stays open
            /// whatever is assigned. Open slides to x = gameWidth - 256 and closed to x =
            /// gameWidth, just past the right edge, always at y 60.
            /// </summary>
            public bool Open
            {
                get { return this.gunPanelOpen; }
                set
                {
                    this.gunPanelOpen = this.Player.CanCloseGunPanel ? value : true;
                    this.gunPanelPos.Dest = new Vector2(Game.gameWidth 
                                - (this.gunPanelOpen ? this.size.X : 0), 60);
                }
            }
            VectorPositionInterpolator redRectPos = new VectorPositionInterpolator(0, 0, 0.4f);
            /// <summary>
            /// Starts at the closed, off-screen position.
            /// </summary>
            VectorPositionInterpolator gunPanelPos = new VectorPositionInterpolator(Game.gameWidth, 60, 0.2f);

            /// <summary>
            /// Player is assigned after the buttons are created; the buttons read it only later,
            /// when drawn or clicked.
            /// </summary>
            public GunPanel(Player p)
                : base() {
                    size = new Vector2(256, 64);
                    add(new GunButton(this, new Vector2(0, 0), 0));
                    add(new GunButton(this, new Vector2(64, 0), 1));
                    add(new GunButton(this, new Vector2(128, 0), 2));
                    add(new GunButton(this, new Vector2(192, 0), 3));
                    this.Player = p;
            }

            /// <summary>
            /// pos takes the interpolator value before it is stepped, so the panel trails its
            /// animation by one step. The marker target is the selected index times the button
            /// width, so gun 2 aims for x 128.
            /// </summary>
            public override bool handle(MouseState mouse) {
                pos = gunPanelPos.Current;
                gunPanelPos.handle();
                redRectPos.Dest.X = SelectedGun * 64;
                redRectPos.handle();
                return base.handle(mouse);
            }

            /// <summary>
            /// Three translucent fills tile the full 256-pixel width: dark before the marker, red
            /// under the 64-pixel marker, and dark after it. The buttons are drawn on top.
            /// </summary>
            public override void draw() {
                float redPos = redRectPos.X;
                Game.Drawer.drawFillRect(pos.X, pos.Y, redPos, size.Y, unchecked((int)0x80000000));
                Game.Drawer.drawFillRect(pos.X + redPos, pos.Y, 64, size.Y, unchecked((int)(0x80ff0000)));
                Game.Drawer.drawFillRect(pos.X + redPos + 64, pos.Y, size.X - 64 - redPos, size.Y, unchecked((int)0x80000000));
                base.draw();
            }
        }
        public class CheatScreen : Component {
            private static Image img;
            int counter;
            private string reason;
            public CheatScreen(Game g, string reason) {
                this.reason = reason;
                if (img == null) {
                    img = Game.Drawer.createImage("cheat.png", 348, 183);
                }
            }

            /// <summary>
            /// Fades in over 64 steps: the backdrop alpha is counter*2, capped at 127. The image
            /// alpha is (alpha&lt;&lt;25)|0x1ffffff, i.e. 2*alpha+1 on white, reaching 255 at the
            /// cap; at counter 10 the backdrop has alpha 20 and the image 41.
            /// </summary>
            public override void draw() {
                int alpha = Math.Min(this.counter * 2, 0x7f);
                Game.Drawer.drawFillRect(0, 0, Game.gameWidth, Game.gameHeight, alpha << 24);
                img.setPosition((Game.gameWidth - img.Width) / 2, (Game.gameHeight - img.Height - 30) / 2);
                img.ColorARGB = (alpha << 25) | 0x1ffffff;
                Game.Drawer.drawImage(img);
                Game.Drawer.drawText(Game.fontSmall, (Game.gameWidth - Game.fontSmall.stringWidth(reason)) / 2, 270, reason, System.Drawing.Color.White);
            }

            /// <summary>
            /// Counts steps for the fade and claims the mouse in every step.
            /// </summary>
            public override bool handle(MouseState mouse) {
                counter++;
                return true;
            }
        }

        public class WinnerScreen : Component {

            private string name;
            private string winText;
            /// <summary>
            /// Negative start delays everything: nothing is drawn for the first 180 steps.
            /// </summary>
            private int counter = -180;
            private FloatPositionInterpolator posWinner = new FloatPositionInterpolator(0, 0.1f);
            private FloatPositionInterpolator posWinText = new FloatPositionInterpolator(Game.gameWidth, 0.1f);
            /// <summary>
            /// A null name shows "Too bad / Nobody won". Positions are in scaled units: the name
            /// starts left of the screen and is centred within gameWidth/3, the width visible at
            /// 3x, so with width 600 and a 40-pixel name it stops at 80 (240 on screen). The second
            /// line starts at gameWidth, off the right edge at 2x, and is centred within
            /// gameWidth/2.
            /// </summary>
            public WinnerScreen(Game g, string playerName) {
                if (playerName != null) {
                    this.name = playerName;
                    this.winText = "is the winner!";
                } else {
                    this.name = "Too bad";
                    this.winText = "Nobody won";
                }
                posWinner.Current = -Game.font.stringWidth(this.name) * 2 - 4;
                posWinner.Dest = (Game.gameWidth / 3 - Game.font.stringWidth(this.name)) / 2;
                posWinText.Dest = (Game.gameWidth / 2 - Game.font.stringWidth(this.winText)) / 2;
            }

            /// <summary>
            /// Each text is drawn black one pixel down and right, then white on top, as a drop
            /// shadow; the matrix is restored after each scaled part. The backdrop fades to alpha
            /// 160 over 80 steps.
            /// </summary>
            public override void draw() {
                if (this.counter < 0)
                    return;
                Matrix m = Game.Drawer.CurrentMatrix;
                int alpha = Math.Min(this.counter * 2, 0xa0);
                Game.Drawer.drawFillRect(0, 0, Game.gameWidth, Game.gameHeight, alpha << 24);
                Game.Drawer.scaleScreen(3, 3);
                Game.Drawer.drawText(Game.font, posWinner.Current + 1, 34, name, System.Drawing.Color.Black);
                Game.Drawer.drawText(Game.font, posWinner.Current, 33, name, System.Drawing.Color.White);
                Game.Drawer.CurrentMatrix = m;
                Game.Drawer.scaleScreen(2, 2);
                Game.Drawer.drawText(Game.font, posWinText.Current + 1, 86, winText, System.Drawing.Color.Black);
                Game.Drawer.drawText(Game.font, posWinText.Current, 85, winText, System.Drawing.Color.White);
                Game.Drawer.CurrentMatrix = m;
            }

            public override bool handle(MouseState mouse) {
                this.counter = Math.Min(this.counter + 1, 1024);
                if (this.counter >= 120)
                    posWinner.handle();
                if (this.counter >= 150)
                    posWinText.handle();
                return true;
            }
        }
    }
}
