/*
 * A projectile fired by a player: each call to handle adds gravity and wind to its velocity, then
 * moves its 10-by-10 box at most one unit per axis per step and tests every terrain pixel the box
 * covers. On the first solid pixel it explodes: it clears a disk of terrain whose radius is the
 * gun's power, refreshes the terrain texture, asks the game for an explosion effect and raises
 * Exploded. After that, handle does nothing. The gun index selects both the crater radius and the
 * LifeLose value.
 */
using System;
using Microsoft.DirectX;
namespace Canon
{
    delegate void SimpleEvent(object o);

    class Missile : PlayingObject
    {
        private static CanonGfx.Image img;
        float _x;
        float _y;
        float vx;
        float vy;
        int impact;
        int _width;
        int _height;
        Game game;
        bool alive;

        /// <summary>
        /// Crater radius for each gun index, also used as the drawn width of the bomb.
        /// </summary>
        static int[] gunPower = {
                    10,
                    30,
                    80,
                    250
                };
        static int[] gunLifeLose = {
                    5,
                    15,
                    30,
                    50
                };

        public event SimpleEvent Exploded;

        public float X
        {
            get
            {
                return _x;
            }
        }

        public float Y
        {
            get
            {
                return _y;
            }
        }

        public int Width
        {
            get
            {
                return _width;
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
        }

        public Microsoft.DirectX.Vector2 Speed
        {
            get
            {
                return new Vector2(vx, vy);
            }
        }

        public int LifeLose
        {
            get
            {
                return gunLifeLose[gunType];
            }
        }

        int gunType;

        /// <summary>
        /// no_arme indexes the four-entry tables, so it must be 0 to 3 or the lookup throws.
        /// </summary>
        public Missile(Game g, float x, float y, float speed, float angle, int no_arme)
        {
            game = g;
            _x = x;
            _y = y;
            impact = gunPower[no_arme];
            vx = (float)Math.Cos(angle) * speed;
            vy = (float)Math.Sin(angle) * speed;
            _width = _height = 10;
            gunType = no_arme;

            alive = true;
            if (img == null)
            {
                img = Game.Drawer.createImage("bomb.png",128, 80);
                img.BilinearFiltering = true;
            }
        }

        public void handle()
        {
            if (!alive)
                return;

            // Gravity adds 0.1 per call; the sine of the wind is subtracted from vy because screen
            // y grows downward.
            vy += 0.1f;
            vx += game.WindForce * (float)Math.Cos(game.WindDirection) * 0.1f;
            vy -= game.WindForce * (float)Math.Sin(game.WindDirection) * 0.1f;

            float vxa = Math.Abs(vx);
            float vya = Math.Abs(vy);
            int vxs = Math.Sign(vx), vys = Math.Sign(vy);

            // Stepping by at most one unit stops the box from skipping over thin terrain: vx 2.5
            // and vy -1 give steps of (1,-1), (1,0) and (0.5,0).
            while (vxa != 0 || vya != 0)
            {
                _x += Math.Min(1, vxa) * vxs;
                _y += Math.Min(1, vya) * vys;
                vxa -= Math.Min(1, vxa);
                vya -= Math.Min(1, vya);

                for (int p = (int)_x; p < (int)_x + _width; p++)
                    for (int q = (int)_y; q < (int)_y + _height; q++)
                    {
                        if (game.Terrain.getPixel(p, q))
                        {
                            explode(p, q);
                            return;
                        }
                    }
            }
        }

        /**
         * Explose.
         */
        public void explode(int ptImpactX, int ptImpactY)
        {
            alive = false;
            // q is the x offset and p the y offset; only points strictly inside the radius are
            // cleared, and the texture is refreshed once after the whole disk.
            for (int p = -impact; p < impact; p++)
                for (int q = -impact; q < impact; q++)
                    if (q * q + p * p < impact * impact)
                        game.Terrain.clearPixel(q + ptImpactX, p + ptImpactY);
            game.Terrain.updateTexture();
            game.addExplosion(this, ptImpactX,ptImpactY, impact);

            Exploded(this);
        }

        /**
         * Explose.
         */
        public void explode()
        {
            explode((int)X + Width / 2, (int)Y + Height / 2);
        }

        public void draw()
        {
            img.Angle = (float)Math.Atan2(-vy, vx);
            // The width equals the impact radius and the height keeps the image's aspect, so
            // radius 80 on the 128-by-80 image gives 80 by 50.
            img.setScale(impact, impact * img.Height / img.Width);
            img.setPosition(_x - img.ScaleWidth/2, _y - img.ScaleHeight/2);
            Game.Drawer.drawImage(img);
        }
    }
}
