/*
 * A rigid rectangle that moves over the terrain with velocity, spin and gravity scaled by weight.
 * Its pose matrix mat rotates the rectangle about its centre by -Angle and places it at X, Y. It
 * is rebuilt whenever X, Y or Angle is set, and collision tests map the border points of the
 * rectangle through it into terrain pixels. handle applies one tick of velocity through move,
 * which advances x, then y, then the angle in small steps, stops and bounces on contact, and turns
 * contact at the intended pose into spin.
 */
using System;
using Microsoft.DirectX;

namespace Canon
{
    abstract class RectangularObject:PlayingObject
    {
        float _x;

        public float X
        {
            get
            {
                return _x;
            }
            protected set
            {
                _x = value;
                calcMatrix();
            }
        }
        float _y;

        public float Y
        {
            get
            {
                return _y;
            }
            protected set
            {
                _y = value;
                calcMatrix();
            }
        }
        int width;

        public int Width
        {
            get
            {
                return width;
            }
            protected set
            {
                width = value;
            }
        }
        int height;

        public int Height
        {
            get
            {
                return height;
            }
            protected set
            {
                height = value;
            }
        }
        float _angle;

        public float Angle
        {
            get
            {
                return _angle;
            }
            private set
            {
                _angle = value;
                calcMatrix();
            }
        }

        /// <summary>
        /// Gravity adds 0.05 times Weight per tick, and vertical bounces are divided by it.
        /// </summary>
        protected float Weight = 1;

        protected Matrix mat;

        private RectangularObject()
        {
        }

        protected Terrain t;
        protected float Vx,Vy,Vangular;

        public RectangularObject(Terrain terrain)
        {
            Angle = 0;
            t = terrain;
            Vx = 0;
            Vy = 0;
            Vangular = 0;
        }

        public abstract void draw();

        public virtual void handle(bool usePhysics)
        {
            if (usePhysics)
            {
                move(Vx, Vy, Vangular);

                // Gravity is added after moving, so it only takes effect on the next tick.
                Vy += 0.05f * Weight;
            }
        }

        public bool inMe(CanonGfx.Rectangle point)
        {
            Matrix m = Matrix.Invert(Matrix.Translation(-Width / 2, -Height / 2, 0) * Matrix.RotationZ(-Angle) * Matrix.Translation(Width / 2, Height / 2, 0) * Matrix.Translation(X, Y, 0));

            Vector2[] l = {
                              new Vector2(point.X, point.Y),
                              new Vector2(point.X + point.Width, point.Y),
                              new Vector2(point.X, point.Y + point.Height),
                              new Vector2(point.X + point.Width, point.Y + point.Height)
                          };

            foreach (Vector2 v in l)
            {
                v.TransformCoordinate(m);

                if (v.X >= 0 && v.Y >= 0 && v.X <= Width && v.Y <= Height)
                    return true;
            }
            return false;
        }

        protected void move(float moveX, float moveY, float moveAngle)
        {
            // The whole move is tried first only to sample the contact point at the intended pose,
            // and is then undone; the stepped moves below decide the real motion.
            X += moveX;
            Y += moveY;
            Angle += moveAngle;
            Collision point;
            checkCollision(out point);
            X -= moveX;
            Y -= moveY;
            Angle -= moveAngle;

            float ox;

            // x advances in steps of at most 0.5, so moveX 1.2 gives 0.5, 0.5 and 0.2. On contact
            // the last step is undone, Vx reverses at half size and moveX keeps the blocked
            // remainder.
            while (moveX != 0)
            {
                ox = X;

                X += moveX > 0 ? Math.Min(0.5f, moveX) : Math.Max(-0.5f, moveX);

                if (checkCollision())
                {
                    X = ox;
                    Vx = -Vx * 0.5f;
                    break;
                }

                moveX = attenue(moveX, 0.5f);
            }

            float oy;

            while (moveY != 0)
            {
                oy = Y;

                Y += moveY > 0 ? Math.Min(0.5f, moveY) : Math.Max(-0.5f, moveY);

                if (checkCollision())
                {
                    Y = oy;
                    // Heavier objects bounce less: Vy 2 with Weight 2 becomes -0.5.
                    Vy = -Vy * 0.5f / Weight;
                    break;
                }

                moveY = attenue(moveY, 0.5f);
            }

            float oa;

            // Rotation steps by at most 0.005; on contact the body is shifted so that the touching
            // point returns to where it sat before the step, and the rotation stops.
            while (moveAngle != 0)
            {
                oa = Angle;
                Matrix oldmat = mat;

                Angle += (moveAngle > 0) ? Math.Min(moveAngle, 0.005f) : Math.Max(moveAngle, -0.005f);

                Collision p;
                if (checkCollision(out p))
                {
                    Vector2 v = p.point();
                    Vector2 u = relativePos(v);
                    u.TransformCoordinate(oldmat);
                    Vector2 delta = u - v;
                    Angle = oa;
                    move(delta.X, delta.Y, 0);
                    break;
                }

                moveAngle = attenue(moveAngle, 0.005f);
            }

            // Spin comes from the average contact point at the intended pose and from the blocked
            // remainder of the move, which is zero on any axis that finished its steps.
            if (point.active())
            {
                handleCollision(point.point() + new Vector2(0.5f,0), new Vector2(moveX, moveY));
            }
        }

        private void handleCollision(Vector2 contactPoint, Vector2 impulse)
        {
            const float massInvOverMassAngularInv = 0.0005f;

            impulse.X = -impulse.X;

            Vx = attenue(Vx, 0.1f);
            Vy = attenue(Vy, 0.1f);

            Vector2 radius = contactPoint - absolutePos(width / 2, height / 2);
            radius.Y = -radius.Y;

            // A contact 20 units right of the centre with impulse (0, 1) gives a cross product of
            // 20 and a spin change of 0.01.
            float angVar = cross(radius, impulse) * massInvOverMassAngularInv;

            // Spin is halved on every contact, and changes below 0.001 are ignored, so small
            // contacts only damp it.
            Vangular*=0.5f;
            if (Math.Abs(angVar) >= 0.001f)
                Vangular += angVar;
        }

        void calcMatrix()
        {
            // Rotation is about (width/2, height/2) using integer division; at angle 0 a local
            // point (i, j) maps to (X + i, Y + j).
            mat = Matrix.Translation(-width / 2, -height / 2, 0) * Matrix.RotationZ(-Angle) * Matrix.Translation(width / 2, height / 2, 0) * Matrix.Translation(_x, _y, 0);
        }

        Vector2 absolutePos(Vector2 v)
        {
            v.TransformCoordinate(mat);
            return v;
        }

        Vector2 relativePos(Vector2 v)
        {
            v.TransformCoordinate(Matrix.Invert(mat));
            return v;
        }

        Vector2 absolutePos(float x, float y)
        {
            return absolutePos(new Vector2(x, y));
        }

        Vector2 relativePos(float x, float y)
        {
            return relativePos(new Vector2(x, y));
        }

        float cross(Vector2 v1, Vector2 v2)
        {
            return v1.X * v2.Y - v1.Y * v2.X;
        }

        /// <summary>
        /// Sums and counts solid samples; point() averages them and is only called after active()
        /// is true.
        /// </summary>
        struct Collision
        {
            public Vector2 totalVector;
            public int count;
            public bool active()
            {
                return count > 0;
            }

            public void init()
            {
                totalVector = Vector2.Empty;
                count = 0;
            }

            public Vector2 point()
            {
                return totalVector * (1f / count);
            }
        }

        /// <summary>
        /// Moves v toward zero by qte and returns 0 instead of crossing it: (0.3, 0.5) gives 0,
        /// (-2, 0.5) gives -1.5, and 0 stays 0.
        /// </summary>
        float attenue(float v, float qte)
        {
            int sign = Math.Sign(v);

            if (v > 0)
                v -= qte;
            else
                v += qte;

            if (Math.Sign(v) != sign)
                return 0;

            return v;
        }

        bool checkCollision(out Collision point)
        {
            point = new Collision();
            point.init();

            // Samples the top and bottom edges at integer steps, then the left and right edges;
            // points off the terrain count as solid.
            for (int i = 0; i < width; i++)
            {
                if (t.getPixel(absolutePos(i, 0)))
                {
                    point.count++;
                    point.totalVector += absolutePos(i, 0);
                }
                if (t.getPixel(absolutePos(i, height)))
                {
                    point.count++;
                    point.totalVector += absolutePos(i, height);
                }
            }
            for (int i = 0; i < height; i++)
            {
                if (t.getPixel(absolutePos(0, i)))
                {
                    point.count++;
                    point.totalVector += absolutePos(0, i);
                }
                if (t.getPixel(absolutePos(width, i)))
                {
                    point.count++;
                    point.totalVector += absolutePos(width, i);
                }
            }

            return point.count > 0;
        }

        bool checkCollision()
        {
            // Uses the same samples as above but stops at the first solid one.
            for (int i = 0; i < width; i++)
            {
                if (t.getPixel(absolutePos(i,0)) || t.getPixel(absolutePos(i,height)))
                    return true;
            }
            for (int i = 0; i < height; i++)
            {
                if (t.getPixel(absolutePos(0,i)) || t.getPixel(absolutePos(width,i)))
                    return true;
            }
            return false;
        }
    }
}
