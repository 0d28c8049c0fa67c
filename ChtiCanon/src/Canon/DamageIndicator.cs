/*
 * Shows a damage value as a floating red number that rises and fades in, holds, then rises and
 * fades out, reporting Finished after 120 calls to handle.
 */
using System;

namespace Canon
{
    class DamageIndicator:GraphicalElement
    {
        int time;
        int value;
        int alpha;
        float X, Y;

        public bool Finished
        {
            get
            {
                return time >= 120;
            }
        }

        public DamageIndicator(float x,float y,int value)
        {
            X = x;
            Y = y + 10;
            alpha = 0;
            this.value = value;
        }

        public void handle()
        {
            // Over the first 20 calls alpha climbs by 13 up to the 255 cap; from time 101 it falls
            // by 13 per call while the text keeps rising.
            if (time < 20)
            {
                Y -= 1.5f;
                alpha = Math.Min(255, alpha + 13);
            }
            if (time > 100)
            {
                Y -= 1.5f;
                alpha = Math.Max(0, alpha - 13);
            }

            time++;
        }

        public void draw()
        {
            Game.Drawer.drawText(Game.fontSmall,(int)X,(int)Y,value.ToString(),System.Drawing.Color.FromArgb(alpha,255,0,0));
        }
    }
}
