/*
 * Eases a value toward a target: each handle call moves current by Speed times the remaining
 * distance to Dest. For speeds between 0 and 1 it approaches without overshooting; from 0 toward
 * 100 at speed 0.1 it reads 10, then 19.
 */
using System;
using Microsoft.DirectX;

namespace Canon
{
    abstract class ScalarPositionInterpolator<Type>
    {
        protected Type current;
        public Type Current
        {
            get
            {
                return current;
            }
            // Assigning Current also sets Dest, so the value jumps there and no easing follows.
            set
            {
                Dest = current = value;
            }
        }

        public Type Dest;

        public Type Speed;

        public ScalarPositionInterpolator(Type initial, Type speed)
        {
            Dest = current = initial;
            Speed = speed;
        }
        
        public abstract void handle();
        
    }
    class FloatPositionInterpolator : ScalarPositionInterpolator<float>
    {
        public FloatPositionInterpolator(float initial, float speed) : base(initial,speed)
        { 
        }
        public override void handle()
        {
            current += (Dest - current) * Speed;
        }
    }

    class VectorPositionInterpolator : ScalarPositionInterpolator<Vector2>
    {
        public VectorPositionInterpolator(float x, float y, Vector2 speed) : base(new Vector2(x,y), speed)
        {
        }
        public VectorPositionInterpolator(float x, float y, float speed) : base(new Vector2(x, y), new Vector2(speed,speed))
        {
        }
        
        /// <summary>
        /// Each axis eases on its own, with its own speed.
        /// </summary>
        public override void handle()
        {
            current.X += (Dest.X - current.X) * Speed.X;
            current.Y += (Dest.Y - current.Y) * Speed.Y;
        }
        public float X { get { return current.X; } }
        public float Y { get { return current.Y; } }
    }
}
