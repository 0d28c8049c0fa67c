/*
 * An animated explosion sprite centred on a point, played from a 4-by-4 frame sheet and reporting
 * Finished after 64 calls to handle.
 */
namespace Canon
{
    class Explosion:GraphicalElement
    {
        static CanonGfx.Image img;
        int time;
        float X, Y;
        float size;

        public bool Finished
        {
            get
            {
                return time >= 64;
            }
        }

        public Explosion(float x,float y, float size)
        {
            X = x - size / 2;
            Y = y - size / 2;
            this.size = size;
            if (img == null)
                img = Game.Drawer.createImage("explosion.png",256,256);
        }

        public void handle()
        {
            time++;
        }

        public void draw()
        {
            if (Finished)
                return;

            // Each frame lasts 4 calls, so the 16 frames end at time 64; time 37 gives frame 9,
            // column 1, row 2, source (0.25, 0.5).
            int t = time / 4;

            float tx = (t % 4) * 0.25f, ty = (t / 4) * 0.25f;

            img.setPosition(X,Y);
            img.setSourceRect(new CanonGfx.Rectangle(tx,ty,0.25f,0.25f));
            img.setScale(size, size);
            Game.Drawer.drawImage(img);
        }
    }
}
