/*
 * Keeps one byte per terrain pixel, copied from the fourth byte of each 4-byte texel of the
 * terrain image; a value of 64 or more is solid. Missiles clear pixels and then call
 * updateTexture, which writes the bytes back into the texture so the drawn terrain shows the
 * craters.
 */
namespace Canon
{
    /**
     * Représente le terrain sur lequel jouent les joueurs.
     */
    class Terrain
    {
        byte[,] pixels;
        int width, height;
        CanonGfx.Image img;

        public int Width
        {
            get
            {
                return width;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
        }

        /**
         * Représente le terrain sur lequel jouent les joueurs..
         * @param width Largeur du terrain.
         * @param height Hauteur du terrain.
         */
        public Terrain(CanonGfx.Image img, int width, int height)
        {
            this.width = width;
            this.height = height;

            this.img = img;
            
            // Indexed [y, x]; generate and updateTexture loop over the image size, so width and
            // height must be at least that large or the index throws.
            pixels = new byte[height, width];
            
            generate();
            updateTexture();
        }

        public bool getPixel(int x, int y)
        {
            // Any point outside the terrain counts as solid, so objects and missiles stop at the
            // edges; a value of 63 is empty and 64 is solid.
            return x < 0 || y < 0 || x >= width || y >= height || pixels[y, x] >= 64;
        }

        public bool getPixel(Microsoft.DirectX.Vector2 p)
        {
            return getPixel((int)p.X, (int)p.Y);
        }

        public void clearPixel(int x, int y)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y, x] = 0;
        }

        /**
         * Génère le terrain à partir de l'image.
         */
        public unsafe void generate()
        {
            int pitch;
            int imgw = img.Width, imgh = img.Height;
            Microsoft.DirectX.GraphicsStream gs = img.Tex.LockRectangle(0, 0, out pitch);

            byte* b = (byte*)gs.InternalData;
        
            for (int y = 0; y < imgh; y++)
            {
                for (int x = 0; x < imgw; x++)
                {
                    b += 3;
                    pixels[y, x] = *(b++);
                }
                // Each row holds pitch bytes, which can be more than the width times 4, so the
                // rest of the row is skipped.
                b += pitch - imgw * 4;
            }
            img.Tex.UnlockRectangle(0);
        }

        public unsafe void updateTexture()
        {
            int pitch;
            int imgw = img.Width, imgh = img.Height;
            Microsoft.DirectX.GraphicsStream gs = img.Tex.LockRectangle(0, 0, out pitch);

            byte* b = (byte*)gs.InternalData;

            for (int y = 0; y < imgh; y++)
            {
                for (int x = 0; x < imgw; x++)
                {
                    // Only the fourth byte of each texel is written; the other three keep their
                    // colour.
                    b += 3;
                    *(b++) = pixels[y, x];
                }
                b += pitch - imgw * 4;
            }
            img.Tex.UnlockRectangle(0);
        }

        /**
         * Dessine le terrain.
         */
        public void draw()
        {
            Game.Drawer.drawImage(img);
        }
    }
}
