/*
 * A player's fort, moved by the shared rectangle physics, that turns mouse input into aiming and a
 * charged shot during its turn. Holding the left button charges firing up to 100; releasing the
 * button, or reaching 100, fires a Shared.Shoot locally and, in network games, sends it on. The
 * missile's explosion, or a shot without a missile, raises TurnFinished. handle also advances the
 * damage number, the white flag after death and the power-bar fade, and draw renders all of these
 * in the fort's rotated frame.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace Canon
{
    /**
     * Représente un joueur (ici cette classe contient aussi l'affichage du joueur).
     */
    class Player:RectangularObject
    {
        protected static CanonGfx.Image img;
        protected static CanonGfx.Image imgCanon;
        protected static CanonGfx.Image imgPowerBar;
        protected static CanonGfx.Image imgWhiteFlag;
        float _shotAngle;
        Game game;
        Missile missile;

        public float ShotAngle
        {
            get
            {
                // The body angle is added because draw has already rotated the screen by -Angle;
                // the net rotation of the cannon, like the angle used to fire, is the raw stored
                // value.
                return _shotAngle + Angle;
            }
            set
            {
                _shotAngle = value;
            }
        }

        public event SimpleEvent TurnFinished;

        System.Drawing.Color color;

        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        int life = 100;

        public int Life
        {
            get
            {
                return life;
            }
            set
            {
                life = Math.Max(0, value);
            }
        }

        public bool CanFire = false;
        /// <summary>
        /// Starting ammunition for each gun index; fire never decrements gun 0, so its single count
        /// stays available.
        /// </summary>
        public int[] GunCount = new int[] { 1, 10, 4, 1 };
        /// <summary>
        /// firing is the charge from 1 to 100 while the button is held; firingFade counts up from 1
        /// after a shot, resets both values at 100, and blocks mouse input until then.
        /// </summary>
        int firing = 0, firingFade = 0;

        public Missile Missile
        {
            get
            {
                return missile;
            }
        }

        public string Name;

        public bool CanCloseGunPanel
        {
            get
            {
                // Closing is allowed when the selected gun still has ammunition or the player
                // cannot fire; otherwise handle reopens the panel on every call.
                return (GunCount[SelectedGun] != 0 || !CanFire);
            }
        }

        DamageIndicator damage;
        int lastLife;

        public int SelectedGun;

        int whiteFlagCounter;
        FloatPositionInterpolator whiteFlagPos = new FloatPositionInterpolator(0, 0.1f);

        /**
         * Crée un joueur.
         * @param position Position du joueur.
         */
        public Player(Game g, Vector2 position, Terrain terrain, Color c)
            : base(terrain)
        {
            X = position.X - 30;
            Y = position.Y - 44;
            loadResources();

            Width = 60;
            Height = 48;

            game = g;
            color = c;

            lastLife = life;
        }

        /**
         * Gère un joueur pendant un tour.
         * @param mouse Si non nul, permet de récupérer l'état de la souris.
         */
        public void handle(CanonInterface.MouseState mouse, bool usePhysics)
        {
            base.handle(usePhysics);

            if (damage != null)
            {
                damage.handle();
                if (damage.Finished)
                    damage = null;
            }

            if (life == 0)
            {
                // The flag starts moving toward -30 after 100 calls at zero life, and it is drawn
                // only once the counter passes 100.
                if (++whiteFlagCounter == 100)
                    whiteFlagPos.Dest = -30;
            }
            whiteFlagPos.handle();

            if (firingFade > 0)
            {
                if (++firingFade == 100)
                {
                    firing = firingFade = 0;
                }
            }

            if (!CanCloseGunPanel)
                game.openGunPanel();

            if (mouse != null && mouse.isInScreen() && firingFade == 0)
            {
                // && binds tighter than ||, so a full charge of 100 fires even without a release.
                // Strength runs from 2 to 10: a charge of 50 gives 6.
                if (mouse.isReleased(MouseButtons.Left) && firing > 0 || firing == 100)
                {
                    Vector2 v = new Vector2(0, 0);
                    // Takes the cannon pivot (27, 9) in the fort's frame, rotates it by -Angle
                    // about the fort centre and moves it to X, Y, which gives the missile's start
                    // point in the world.
                    Matrix transMat = Matrix.Translation(27, 9, 0) * Matrix.Translation(-Width / 2, -Height / 2, 0) * Matrix.RotationZ(-Angle) * Matrix.Translation(Width / 2, Height / 2, 0) * Matrix.Translation(X, Y, 0);
                    v.TransformCoordinate(transMat);
                    Shared.Shoot sh = new Shared.Shoot(v.X, v.Y, SelectedGun, _shotAngle, 2 + firing * 8 / 100f);
                    fire(sh);
                    firingFade = 1;
                    CanFire = false;
                    Game.sfxTir.Play();

                    if (game.Net)
                        game.Connection.send(sh);
                }
                else if (mouse.isClicked(MouseButtons.Left) && CanFire && firing == 0 && !usePhysics && GunCount[SelectedGun] > 0)
                {
                    firing = 1;
                }
                else if (mouse.isDown(MouseButtons.Left) && CanFire && firing > 0)
                {
                    firing++;
                }
                else if (CanFire)
                {
                    Vector2 pos = new Vector2(X + Width / 2, Y + Height / 2);

                    float angle = (float)Math.Atan2(mouse.AbsolutePosition.Y - pos.Y, mouse.AbsolutePosition.X - pos.X);

                    ShotAngle = angle;
                }
            }

            if (missile != null)
                missile.handle();

            // Calcule les pertes de vie
            if (life < lastLife)
                damage = new DamageIndicator(Width/2-8,0,lastLife - life);
            // Keeping this value lets the next call spot a drop in life and show it as a new
            // damage indicator, which replaces any current one.
            lastLife = life;
        }

        /**
         * Crée le missile dans la direction courante du joueur.
         */
        public void fire(Shared.Shoot sh)
        {
            // Explosion sans missile
            if (sh.w < 0)
            {
                // A negative gun index is a shot without a missile, so the turn ends at once.
                missileExploded(this);
                return;
            }
            if (sh.w >= GunCount.Length)
            {
                game.signalCheat("Player " + Name + " used an unknown weapon " + sh.w);
                missileExploded(this);
                return;
            }
            missile = new Missile(game, sh.x, sh.y, sh.strength, sh.angle, sh.w);
            // Gun 0 is not counted; a count going below zero is reported as a cheat, but the shot
            // is still fired.
            if (sh.w > 0)
                if (--GunCount[sh.w] < 0)
                    game.signalCheat("Player " + Name + " had none of this weapon " + sh.w);
            missile.Exploded += new SimpleEvent(missileExploded);
            game.CameraFollows = missile;
        }

        /**
         * Bouge le joueur en x et en y.
         */
        public void push(Vector2 speed)
        {
            Vx += speed.X;
            Vy += speed.Y;
        }

        /**
         * Appelé quand le missile explose.
         */
        public void missileExploded(object sender)
        {
            missile = null;
            TurnFinished(this);
        }

        public override void draw()
        {
            CanonGfx.Gfx g = Game.Drawer;
            Matrix mat = g.CurrentMatrix;
            
            // The source rect is Width/64 by Height/64 of the texture, which is 0.9375 by 0.75 for
            // a 60-by-48 fort.
            img.setSourceRect(new CanonGfx.Rectangle(0,0,Width/64f,Height/64f));
            
            g.moveScreen(X, Y);
            g.rotateScreen(-Angle,Width/2,Height/2);

            // mat2 keeps the rotated fort frame so that the cannon's extra rotation can be undone
            // before the indicator and power bar are drawn.
            Matrix mat2 = g.CurrentMatrix;

            if (whiteFlagCounter > 100)
            {
                imgWhiteFlag.setPosition(0, whiteFlagPos.Current);
                Game.Drawer.drawImage(imgWhiteFlag);
            }

            img.setScale(Width, Height);
            
            img.Color = color;
            g.drawImage(img);

            g.moveScreen(27, 9);
            g.rotateScreen(ShotAngle, 3, 3);

            g.drawImage(imgCanon);

            g.CurrentMatrix = mat2;

            if (damage != null)
                damage.draw();

            if (firing > 0)
            {
                // Bar alpha stays 255 until firingFade reaches 60, then falls toward 0 by 100;
                // firingFade 80 gives 255 - 127 = 128, shifted into the top byte over white.
                imgPowerBar.ColorARGB = (255 - Math.Max(0, firingFade - 60) * 255 / 40 << 24) | 0x00ffffff;

                g.moveScreen(0, -20);

                // Rectangle vide
                imgPowerBar.setSourceRect(new CanonGfx.Rectangle(0, 0, 1, 0.5f));
                imgPowerBar.setScale(60, 15);
                g.drawImage(imgPowerBar);

                // Barre
                imgPowerBar.setSourceRect(new CanonGfx.Rectangle(0, 0.475f, firing / 100f, 0.5f));
                // The filled part takes the same fraction of the texture width and of the 60-unit
                // bar, so a charge of 25 draws 15 units.
                imgPowerBar.setScale(60 * firing / 100f, 15);
                g.drawImage(imgPowerBar);

                g.moveScreen(0, 20);
            }

            g.CurrentMatrix = mat;

            if (missile != null)
                missile.draw();
        }

        static void loadResources()
        {
            // The images are static and shared by all players, and they load once on the first
            // construction.
            if (img == null)
            {
                img = Game.Drawer.createImage("fort.png");
                imgCanon = Game.Drawer.createImage("canon.png");
                imgPowerBar = Game.Drawer.createImage("powerbar.png");
                imgWhiteFlag = Game.Drawer.createImage("whiteflag.png");
            }
        }
    }
}
