/*
 * Runs one artillery match. The constructor reads a map script from XML and builds the terrain,
 * sky, players and UI components; after that, handle and draw are called in turn each frame.
 * handle counts down the physics window and applies a queued network shot once physics settles. It
 * also sends the mouse to UI components or to the current player, resolves missile hits on players
 * and crates, and steps the camera interpolators. A turn passes through turnFinished,
 * nextTurnTimer, giveTurnToNextPlayer and nextRound. In a network game, ConnectionManager events
 * only store or apply rounds, shots and angles, and the frame loop acts on them.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using CanonGfx;
using System.Xml;
using Shared;
using System.Drawing;
using System.Collections.Generic;
using ChtiCanon;
using static Canon.CanonInterface;

namespace Canon
{
    class Game
    {
        /// <summary>
        /// Holds map settings parsed from one XML file whose root element must be named map. Width,
        /// height, bgfile, skyfile and bgmusic come from its attributes, and each child player
        /// element adds one start position.
        /// </summary>
        private class Settings
        {
            public int width;
            public int height;
            public string bgFile;
            public string skyFile;
            public string bgMusic;
            public int players;
            /// <summary>
            /// Start positions in the order the player elements appear; players is the next free
            /// slot and ends up as the number read.
            /// </summary>
            public Vector2[] playerPos = new Vector2[6];

            public Settings(string file)
            {
                XmlDocument doc = new XmlDocument();

                doc.Load(file);
                // ChildNodes[0] is taken as the root, so the document must begin directly with the
                // map element: a leading XML declaration node would be seen here and rejected.
                XmlNode map = doc.ChildNodes[0];
                if (map.Name != "map")
                {
                    throw new ApplicationException("Invalid root");
                }
                // Unknown attributes are ignored and missing ones leave the field at its default
                // of 0 or null; int.Parse throws on a non-numeric width or height.
                foreach (XmlAttribute a in map.Attributes)
                {
                    if(a.Name == "width")
                    { 
                        width = int.Parse(a.Value);
                    }
                    else if (a.Name == "height")
                    { 
                        height = int.Parse(a.Value);
                    }
                    else if (a.Name == "bgfile")
                    { 
                        bgFile = a.Value;
                    }
                    else if (a.Name == "skyfile")
                    {
                        skyFile = a.Value;
                    }
                    else if (a.Name == "bgmusic")
                    {
                        bgMusic = a.Value;
                    }
                }
                // Walks the root's direct children; nodes not named player are skipped.
                foreach (XmlNode p in doc.ChildNodes[0])
                {
                    if (p.Name == "player")
                    {
                        // A player element without x or y keeps 0 for that coordinate.
                        foreach (XmlAttribute a in p.Attributes)
                        {
                            if (a.Name == "x")
                            {
                                playerPos[players].X = int.Parse(a.Value);
                            }
                            else if (a.Name == "y")
                            {
                                playerPos[players].Y = int.Parse(a.Value);
                            }
                        }
                        // Counted even when the element had no attributes, so every player element
                        // takes a slot.
                        players++;
                    }
                }
            }
        }

        public MouseState mouse = new MouseState();

        /// <summary>
        /// Logical screen size in pixels, used for camera centring, zoom and scroll limits and
        /// mouse mapping; the game area has the same size.
        /// </summary>
        public const int screenWidth = 640;
        public const int screenHeight = 360;
        public const int gameWidth = screenWidth;
        public const int gameHeight = screenHeight;
        
        /// <summary>
        /// Static and shared: each new Game replaces it with a Gfx for its device, while fonts are
        /// built only once in initStaticResources, through whichever drawer exists then.
        /// </summary>
        private static Gfx drawer = null;
        public static Gfx Drawer
        {
            get
            {
                return Game.drawer;
            }
        }

        private GameControl gc;

        /// <summary>
        /// Null in a local game, so callers check Net first.
        /// </summary>
        public ChtiCanon.Program.GameThread GameThread
        {
            get
            {
                if (!Net)
                    return null;
                return gc.GameThread;
            }
        }

        /// <summary>
        /// The game counts as networked while the game thread holds a connection; CM_winner clears
        /// it, and from then on every Net check takes the local path.
        /// </summary>
        public bool Net
        {
            get
            {
                return gc.GameThread.Connection != null;
            }
        }

        BackgroundImage background;
        Terrain terrain;

        /// <summary>
        /// Indexed by player slot, so the slot number picks the tank colour.
        /// </summary>
        static Color[] tankColors = new Color[] 
        {
            Color.FromArgb(255, 64, 64), 
            Color.FromArgb(255, 255, 64),
            Color.FromArgb(64, 255, 64), 
            Color.FromArgb(64, 255, 255), 
            Color.FromArgb(64, 64, 255),
            Color.FromArgb(255, 64, 255)
        };

        /// <summary>
        /// True while the whole-map view is on; handleCamera stops following and resetting zoom
        /// while it is set.
        /// </summary>
        private bool dezoom;
        /// <summary>
        /// Scroll offset in world pixels, zero or negative as the view moves right or down, eased
        /// toward Dest each frame.
        /// </summary>
        private VectorPositionInterpolator scrollPosition;
        private VectorPositionInterpolator zoomValue;

        public Terrain Terrain
        {
            get
            {
                return terrain;
            }
        }

        /// <summary>
        /// Object the camera centres on: normally the turn player, or a falling crate until
        /// endFollowingCrateTimer fires.
        /// </summary>
        public PlayingObject CameraFollows = null;

        private Timer nextTurnTimer = new Timer(120);
        private Timer endFollowingCrateTimer = new Timer(180);
        private List<Caisse> crateList = new List<Caisse>();
        /// <summary>
        /// Short-lived effects such as explosions, dropped from the list once Finished.
        /// </summary>
        private List<GraphicalElement> geList = new List<GraphicalElement>();

        private ComponentManager components = new ComponentManager();

        GunPanel gunPanel;


        private Player[] players;
        /// <summary>
        /// The player this client controls; in a local game nextRound moves it to the turn player,
        /// so both players share one mouse.
        /// </summary>
        private Player MyPlayer
        {
            get
            {
                return players[myPlayerNumber];
            }
        }

        private Player TurnPlayer
        {
            get
            {
                return players[currentPlayerTurn];
            }
        }

        private bool MyTurn
        {
            get
            {
                return TurnPlayer == MyPlayer;
            }
        }
        private int myPlayerNumber;
        private int currentPlayerTurn;

        private float windDirection;
        public float WindDirection
        {
            get
            {
                return windDirection;
            }
        }

        private float windForce;
        public float WindForce
        {
            get
            {
                return windForce;
            }
        }

        /// <summary>
        /// Frames of physics left. Activation sets it to 150 and handle subtracts one per call, so
        /// physics stays on for 150 frames after the last activation; a missile in flight
        /// reactivates it every frame.
        /// </summary>
        private int physicsTime;
        private bool PhysicsActive
        {
            get
            {
                return physicsTime != 0;
            }
            set
            {
                physicsTime = value ? 150 : 0;
            }
        }

        /// <summary>
        /// Set by the network events and consumed, then reset to null, by giveTurnToNextPlayer and
        /// handle.
        /// </summary>
        private Round receivedRound = null;
        private Shoot receivedShoot = null;

        private WindIndicator windIndicator;

        private PlayerStatIndicator indicator;

        private ChtiCanon.CanonAudio.Sound bgMusic;

        public static CanonGfx.Font font;
        public static CanonGfx.Font fontSmall;
        public static CanonGfx.Font fontVerySmall;
        public static ChtiCanon.CanonAudio.Sound sfxTir;

        public ChtiCanon.ConnectionManager Connection
        {
            get
            {
                if (!Net) return null;
                return GameThread.Connection;
            }
        }

        public Game(Device dev, GameControl gc)
        {
            // A local game uses map 4; in a network game the server's zero-based index is shifted
            // by one, for example map 0 loads map-script1.xml.
            int mapnum = 4;
            this.gc = gc;
            if (Net)
            {
                this.players = new Player[GameThread.Game.pos.Length];
                myPlayerNumber = GameThread.GamerId;
                mapnum = GameThread.Game.map+1;
            }
            else
            {
                players = new Player[2]; 
            }

            Settings settings = new Settings(getResourceFile(String.Concat("map-script", mapnum, ".xml")));

            // Created before the images below are loaded through it and before initStaticResources
            // builds fonts with it.
            drawer = new Gfx(dev);
            terrain = new Terrain(drawer.createImage(settings.bgFile, settings.width, settings.height, Format.A8B8G8R8), settings.width, settings.height); 
            background = new BackgroundImage(drawer.createImage(settings.skyFile,settings.width,settings.height,Format.A8B8G8R8));
            for(int i = 0; i < players.Length; i++)
            {
                int index;
                // Online, the server's pos table maps slot i to a start position in the map, while
                // the slot itself keeps deciding colour and identity.
                if(Net)
                    index = GameThread.Game.pos[i];
                else
                    index = i;
                players[i] = new Player(this, new Vector2(settings.playerPos[index].X, settings.playerPos[index].Y), terrain, tankColors[i]);
                if (Net)
                {
                    players[i].Name = GameThread.PlayerName(i);
                }
                else
                {
                    players[i].Name = "Player " + (i + 1);
                }
            }

            // Scroll starts at the map's top-left corner and zoom at 1, easing by 10% and 15% of
            // the remaining distance per frame.
            this.scrollPosition = new VectorPositionInterpolator(0f, 0f, 0.1f);
            this.zoomValue = new VectorPositionInterpolator(1f, 1f, 0.15f);

            components.add(new ZoomButton(this, new Vector2(594, 0)));
            components.add(new GunListButton(this, new Vector2(594, 30)));
            
            components.add(windIndicator = new WindIndicator(new Vector2(0, 0)));

            // The panel starts with MyPlayer; in a local game handle switches it to whoever is on
            // turn.
            components.add(gunPanel = new CanonInterface.GunPanel(MyPlayer));

            indicator = new PlayerStatIndicator(this, players);
            components.add(new PlayerPanelButton(this, new Vector2(0, 80)));
            components.add(indicator);

            mouse.setLeft();

            components.add(nextTurnTimer);
            components.add(endFollowingCrateTimer);

            // Only the turn player is subscribed to TurnFinished; giveTurnToNextPlayer and
            // nextRound move the subscription to the next player.
            TurnPlayer.TurnFinished += new SimpleEvent(this.turnFinished);
            CameraFollows = TurnPlayer;

            PhysicsActive = false;
            
            initStaticResources();
            // A failure to load or play the music is swallowed, so the game runs silently instead.
            try
            {
                bgMusic = new CanonAudio.Sound(getResourceFile(settings.bgMusic), true);
                bgMusic.Play();
            }catch(System.Exception)
            {}

            endFollowingCrateTimer.Tick += endFollowingCrate;
            // Online, no one gets to fire here. Calling turnFinished reports this client's alive
            // state and starts the timer that waits for the server's first Round.
            if (Net)
            {
                connectSrvEvents(Connection);
                this.turnFinished(this);
            }
            else
                TurnPlayer.CanFire = true;
        }

        /// <summary>
        /// Loads the shot sound and three fonts only once; sfxTir doubles as the loaded flag, so
        /// later Games reuse them.
        /// </summary>
        private void initStaticResources()
        {
            if (sfxTir == null)
            {
                sfxTir = new CanonAudio.Sound(getResourceFile("tir.wav"), false);
                font = Game.drawer.createFont("segoe.png", "segoe.txt");
                fontSmall = Game.drawer.createFont("segoesmall.png", "segoesmall.txt");
                fontVerySmall = Game.drawer.createFont("segoevsmall.png", "segoevsmall.txt");
            }
        }

        /// <summary>
        /// World-to-screen transform: translation by the clamped scroll, cut to whole pixels,
        /// followed by zoom scaling. handle inverts it to map the mouse into world space.
        /// </summary>
        private Matrix getZoomScrollMatrix()
        {
            Vector2 scroll = clampScrolling(scrollPosition.Current);
            return Matrix.Translation((int)scroll.X, (int)scroll.Y, 0) * Matrix.Scaling(zoomValue.X, zoomValue.Y, 1f);
        }

        public void handle()
        {
            if (physicsTime > 0)
                physicsTime--;

            // A shot from the server is held until the previous physics settles, so the missile
            // launches only into a still world.
            if (!PhysicsActive && receivedShoot != null)
            {
                TurnPlayer.fire(receivedShoot);
                receivedShoot = null;
            }

            mouse.handle();
            // Components see the mouse first; if one consumes it, the player does not aim or fire
            // with it.
            bool handledByComponent =  components.handle(mouse);

            if(!gunPanel.Open && !handledByComponent && MyTurn)
            {
                /* Transform the mouse position vector accordingly to the zoom
                 * and scrolling so that the tank fits correctly with the mouse.
                 * This is necessary because the zoom and scroll are applied in
                 * the draw function. */
                Vector2 _mousePos = mouse.Position;
                Vector2 mousePos = mouse.AbsolutePosition;
                float _shotAngle = TurnPlayer.ShotAngle;
                // AbsolutePosition is in screen pixels. The inverse matrix gives world pixels, and
                // dividing by the screen size gives the relative form Position uses, so the tank
                // aims at the world point under the cursor.
                mousePos.TransformCoordinate(Matrix.Invert(getZoomScrollMatrix()));
                mouse.Position = new Vector2(mousePos.X / screenWidth, mousePos.Y / screenHeight);

                MyPlayer.handle(mouse, PhysicsActive);

                /* Restore the original cursor */
                mouse.Position = _mousePos;

                // Only a change of angle is sent, which lets other clients mirror the aim through
                // CM_angle.
                if (_shotAngle != TurnPlayer.ShotAngle && Net)
                    Connection.send(new Angle(TurnPlayer.ShotAngle));

            }
            else
            {
                // When the mouse is busy or it is not this client's turn, the turn player updates
                // without input; a remote player's angle and shots arrive over the network.
                TurnPlayer.handle(null, PhysicsActive);
            }

            // Offline, the gun panel always shows the player on turn.
            if(!Net)
                gunPanel.Player = TurnPlayer;

            CanonGfx.Rectangle bulle = null;

            // The missile's bounding box is captured once per frame for hit tests, and a missile
            // in flight keeps physics running.
            if (TurnPlayer.Missile != null)
            {
                bulle = new CanonGfx.Rectangle(TurnPlayer.Missile.X,TurnPlayer.Missile.Y, TurnPlayer.Missile.Width, TurnPlayer.Missile.Height);
                PhysicsActive = true;
            }

            foreach (Player p in players)
            {
                if (p != TurnPlayer)
                {
                    p.handle(null, PhysicsActive);
                    if (bulle != null && p.inMe(bulle))
                    {
                        // A direct hit takes the missile's full LifeLose, pushes the player with
                        // 30% of the missile speed and makes the missile explode.
                        p.Life -= TurnPlayer.Missile.LifeLose;
                        p.push(TurnPlayer.Missile.Speed * 0.3f);
                        TurnPlayer.Missile.explode();
                    }
                }
            }

            // An index loop because crates are removed while iterating; i-- revisits the slot the
            // next crate shifts into.
            for (int i = 0; i < crateList.Count; i++)
            {
                Caisse c = crateList[i];
                c.handle(PhysicsActive);
                if (TurnPlayer.Missile != null && c.inMe(bulle))
                {
                    // A missile that hits a crate adds one unit of the contained gun to the
                    // shooter and explodes.
                    TurnPlayer.GunCount[c.ContainedGun]++;
                    TurnPlayer.Missile.explode();
                    crateList.Remove(c);
                    i--;
                }
            }

            // Same remove-and-step-back pattern for effects that have finished.
            for(int i = 0; i < geList.Count; i++)
            {
                geList[i].handle();
                if (geList[i].Finished)
                {
                    geList.Remove(geList[i]);
                    i--;
                }
            }

            // A left click that no component took closes the gun panel.
            if (mouse.isClicked(System.Windows.Forms.MouseButtons.Left) && !handledByComponent)
            {
                gunPanel.Open = false;
            }

            scrollPosition.handle();
            zoomValue.handle();

            windIndicator.SetUp(windDirection, windForce);

            // The camera targets are set after the interpolators have stepped, so new targets take
            // effect on the next frame.
            handleCamera();

        }

        /// <summary>
        /// Draws the world under zoom and scroll, then restores the saved matrix so components and
        /// the credit line draw in screen space.
        /// </summary>
        public void draw()
        {
            Vector2 scrollVector = clampScrolling(scrollPosition.Current);
            Matrix save = drawer.CurrentMatrix;
            
            drawer.clearScreen(System.Drawing.Color.Black);
            drawer.scaleScreen(zoomValue.X, zoomValue.Y);
            // The sky scrolls at half speed horizontally and 90% vertically for parallax, and is
            // sized to the visible area; at zoom 0.5 it covers 1280 by 720 world pixels.
            background.draw(new Vector2(scrollVector.X * 0.5f, scrollVector.Y * 0.9f), new Vector2(screenWidth / zoomValue.X, screenHeight / zoomValue.Y));
            drawer.moveScreen(scrollVector.X, scrollVector.Y);

            terrain.draw();
            
            foreach(Player p in players)
                p.draw();

            foreach (Caisse crate in crateList)
                crate.draw();
            
            foreach (GraphicalElement ge in geList)
                ge.draw();

            drawer.CurrentMatrix = save;

            this.components.draw();
            // The text is drawn twice, first one pixel down and right in half-transparent black,
            // to give the white text a shadow.
            drawer.drawText(font, 1, screenHeight - 19, "Presented by Orvan, Lisette, Pix_Nod, Tamsin and Quillon", Color.FromArgb(128,0,0,0));
            drawer.drawText(font, 0, screenHeight - 20, "Presented by Orvan, Lisette, Pix_Nod, Tamsin and Quillon", Color.White);
        }

        /// <summary>
        /// Centres the camera target: the scroll destination is the negative of the target's centre
        /// minus half the screen, so a centre at (500, 300) gives Dest (-180, -120). Zoom eases
        /// back to 1, and scroll slows to 5% per frame only once zoom has nearly reached 1. The
        /// whole-map view skips all of this.
        /// </summary>
        private void handleCamera()
        {
            if (dezoom)
                return;
            float playerPosX = CameraFollows.X + CameraFollows.Width / 2;
            float playerPosY = CameraFollows.Y + CameraFollows.Height / 2;

            float scrollPositionX = playerPosX - screenWidth / 2;
            float scrollPositionY = playerPosY - screenHeight / 2;

            scrollPosition.Dest = new Vector2(-scrollPositionX, -scrollPositionY);

            zoomValue.Dest.X = 1;
            zoomValue.Dest.Y = 1;
            
            if (Math.Abs(zoomValue.X - 1f) < 0.001f && Math.Abs(zoomValue.Y - 1f) < 0.001f)
            {
                scrollPosition.Speed = new Vector2(0.05f, 0.05f);
            }
        }
        /// <summary>
        /// Keeps the view inside the terrain: scroll stays at most 0 and at least minus the terrain
        /// size plus the visible size at the current zoom. A 1280-wide terrain at zoom 1 allows X
        /// from -640 to 0.
        /// </summary>
        Vector2 clampScrolling(Vector2 scroll)
        {
            scroll.X = Math.Max(-terrain.Width + screenWidth / zoomValue.X, Math.Min(0, scroll.X));
            scroll.Y = Math.Max(-terrain.Height + screenHeight / zoomValue.Y, Math.Min(0, scroll.Y));
            return scroll;
        }
        
        /**
         * Add an explosion and handle players that are within range.
         * @param m The missile. Contains to lifeLoss
         * @param x The x position of the explosion
         * @param y The y position of the explosion
         * @param size The hitbox size. The real sprite will be bigger.
         */
        public void addExplosion(Missile m, float x, float y, float size)
        {
            // The drawn explosion is 2.5 times the damage radius, so size 20 draws at 50.
            geList.Add(new Explosion(x, y, size * 2.5f));
            handleExplosion(m, x, y, size);
        }

        /// <summary>
        /// Runs from nextTurnTimer. Online, it restarts the timer and returns until a Round has
        /// arrived. After that it unhooks itself and the outgoing player, sets the wind and the
        /// next player, and maybe adds a crate. Then it either follows the crate or starts the
        /// round.
        /// </summary>
        private void giveTurnToNextPlayer(object sender)
        {
            Caisse c = null;
            if (Net && receivedRound == null)
            {
                nextTurnTimer.start();
                return;
            }

            // Unhooking here stops the timer from calling this again and stops the old turn player
            // from ending later turns.
            nextTurnTimer.Tick -= giveTurnToNextPlayer;
            TurnPlayer.TurnFinished -= turnFinished;

            if (Net)
            {
                // The server's angle is a fraction of a full circle, turned into radians: 0.25
                // becomes about 1.57.
                windDirection = receivedRound.angle * 2f * (float)Math.PI;
                windForce = receivedRound.windForce;
                currentPlayerTurn = receivedRound.player;
                // The server chose a player that this client sees as dead, and that is reported on
                // screen.
                if (TurnPlayer.Life == 0)
                    this.signalCheat("Player " + TurnPlayer.Name + " could not play");
                if (receivedRound.cratePos >= 0)
                {
                    // cratePos is a fraction of the terrain width less 64: 0.5 on a 1280-wide map
                    // puts the crate at x 608, starting 60 pixels above the top.
                    crateList.Add(c = new Caisse(this, receivedRound.cratePos * (terrain.Width - 64), -60, receivedRound.crateCont));
                }
                receivedRound = null;
            }
            else
            {
                windDirection = Rand.Float * 2f * (float)Math.PI;
                windForce = Rand.Float;
                // Offline, turns rotate in slot order; with two players, slot 1 wraps to 0.
                currentPlayerTurn = (currentPlayerTurn + 1) % players.Length;
                // A crate drops when Rand.Float is below 0.1; its gun is the integer part of
                // Rand.Float times 3, plus 1, so 0.7 gives gun 3.
                if (Rand.Float < 0.1f)
                {
                    crateList.Add(c = new Caisse(this, Rand.Float * (terrain.Width - 64), -60, (int)(Rand.Float * 3) + 1));
                }
            }

            // With a new crate, the camera follows it and physics runs while it falls; the round
            // starts when endFollowingCrateTimer calls endFollowingCrate.
            if (c != null)
            {
                endFollowingCrateTimer.start();
                CameraFollows = c;
                PhysicsActive = true;
            }
            else
                this.nextRound();
        }

        public void endFollowingCrate(object o)
        {
            this.nextRound();
        }

        /// <summary>
        /// Hands control to the new turn player. Offline, this client becomes that player; the
        /// player's TurnFinished is hooked, firing is enabled and the camera returns to it.
        /// </summary>
        public void nextRound()
        {
            if(!Net)
                myPlayerNumber = currentPlayerTurn;
                
            TurnPlayer.TurnFinished += turnFinished;
            TurnPlayer.CanFire = true;
            CameraFollows = TurnPlayer;
        }

        /// <summary>
        /// Called when the turn player's turn ends, and once by the constructor online. It starts
        /// the delay before giveTurnToNextPlayer and, online, tells the server whether this
        /// client's player is alive.
        /// </summary>
        private void turnFinished(object sender)
        {
            nextTurnTimer.start();
            nextTurnTimer.Tick += giveTurnToNextPlayer;
            if(Net)
                Connection.send(MyPlayer.Life > 0);
        }

        public void gunListButtonPressed()
        {
            gunPanel.Open = !gunPanel.Open;
        }

        #region ZoomMap
        /// <summary>
        /// Toggles the whole-map view. Turning it on picks a zoom that fits the terrain to the
        /// screen (a 1280 by 720 map gives 0.5) and scrolls to the origin. Turning it off only
        /// clears dezoom, so handleCamera restores zoom 1 and resumes following.
        /// </summary>
        public void zoomButtonPressed()
        {
            if (dezoom = !dezoom)
            {
                float newZoomX = Game.screenWidth / (float)terrain.Width;
                float newZoomY = Game.screenHeight / (float)terrain.Height;

                zoomValue.Dest.X = newZoomX;
                zoomValue.Dest.Y = newZoomY;

                scrollPosition.Dest.X = 0;
                scrollPosition.Dest.Y = 0;

                scrollPosition.Speed = new Vector2(0.1f, 0.1f);
            }
        }
        #endregion

        /// <summary>
        /// Every resource path is relative, under the res folder.
        /// </summary>
        public static string getResourceFile(string file)
        {
            return "res/" + file;
        }
        /// <summary>
        /// Projects the corner and the size through the device projection into normalized
        /// coordinates. It then scales them by half the control's size, flipping Y, to get window
        /// pixels, and sets the result as the scissor rectangle.
        /// </summary>
        public void setClipping(int x, int y, int width, int height)
        {
            Vector2 a = new Vector2(x,y);
            Vector2 b = new Vector2(width,height);
            a.TransformCoordinate(drawer.dev.Transform.Projection);
            b.TransformCoordinate(drawer.dev.Transform.Projection);
            
            a.X = a.X * gc.Width / 2;
            a.Y = -a.Y * gc.Height / 2;

            b.X = b.X * gc.Width / 2;
            b.Y = -b.Y * gc.Height / 2;

            drawer.dev.ScissorRectangle = new System.Drawing.Rectangle((int)a.X, (int)a.Y , (int)b.X , (int)b.Y );
        }

        public void playerPanelButtonPressed()
        {
            indicator.EnhancedView = !indicator.EnhancedView;
        }

        #region Net Events

        /// <summary>
        /// Each handler only stores or applies incoming data; the frame loop runs the turn logic.
        /// </summary>
        public void connectSrvEvents(ChtiCanon.ConnectionManager cm)
        {
            cm.angle += new System.EventHandler<Shared.Angle>(CM_angle);
            cm.shoot += new System.EventHandler<Shared.Shoot>(CM_shoot);
            cm.winner += new System.EventHandler<Shared.User>(CM_winner);
            cm.round += new System.EventHandler<Shared.Round>(CM_round);
            cm.users += new System.EventHandler<Shared.Users>(CM_users);
        }

        /// <summary>
        /// Every slot missing from the server's user list gets life 0 and a grey colour; ids
        /// outside the player range are ignored.
        /// </summary>
        public void CM_users(object sender, Users e)
        {
            bool[] isAlive = new bool[this.players.Length];
            for (int i = 0; i < isAlive.Length; i++)
                isAlive[i] = false;
            foreach(User u in e.list)
            {
                if (u.id >= 0 && u.id < isAlive.Length)
                    isAlive[u.id] = true;
            }
            for (int i = 0; i < isAlive.Length; i++)
                if (!isAlive[i])
                {
                    this.players[i].Life = 0;
                    this.players[i].Color = Color.Gray;
                }
                    
        }

        /// <summary>
        /// Shows the winner and drops the connection, so Net is false from then on.
        /// </summary>
        public void CM_winner(object sender, User e)
        {
            ComponentManager cm = this.components;
            cm.add(new WinnerScreen(this, e.name));
            this.gc.GameThread.Connection = null;
        }

        public void CM_shoot(object sender, Shoot e)
        {
            this.receivedShoot = e;
        }

        /// <summary>
        /// Applies the remote player's aim to the turn player as it arrives.
        /// </summary>
        public void CM_angle(object sender, Angle e)
        {
            this.TurnPlayer.ShotAngle = e.deg;
        }

        /// <summary>
        /// A Round naming a slot outside the player array is dropped, so giveTurnToNextPlayer keeps
        /// waiting.
        /// </summary>
        public void CM_round(object sender, Round e)
        {
            if (e.player < 0 || e.player >= this.players.Length)
                return;
            this.receivedRound = e;
        }

        #endregion

        public void openGunPanel()
        {
            this.gunPanel.Open = true;
        }

        public void signalCheat(string reason)
        {
            components.add(new CheatScreen(this, reason));
        }

        /// <summary>
        /// Damage falls linearly with the distance from the blast to each player's centre, out to
        /// size plus player height. For LifeLose 50, size 20, height 20 and distance 10, maxDist is
        /// 40 and the damage is (int)(50 * 30 / 40) = 37.
        /// </summary>
        public void handleExplosion(Missile m, float x, float y, float size)
        {
            foreach (Player p in this.players)
            {
                float dist = new Vector2(p.X + p.Width / 2 - x, p.Y + p.Height / 2 - y).Length();
                float maxDist = size + p.Height;
                if (dist < maxDist)
                {
                    p.Life -= (int)(m.LifeLose * (maxDist - dist) / maxDist);
                }
            }
        }
    }
}
