/*
 * Tiles one image over an area of the given size, shifted by the scroll vector so the pattern
 * repeats as it scrolls.
 */
using Microsoft.DirectX;

namespace Canon
{
    class BackgroundImage
    {
        CanonGfx.Image img;

        public BackgroundImage(CanonGfx.Image image)
        {
            img = image;
        }

        public void draw(Vector2 scroll, Vector2 size)
        {
            scroll.X = scroll.X % img.Width;
            scroll.Y = scroll.Y % img.Height;

            // The rectangle is in image-size units: scroll.X 600 on a 256-wide image wraps to 88,
            // so the source starts at -88/256.
            img.setSourceRect(new CanonGfx.Rectangle(-scroll.X/img.Width, -scroll.Y/img.Height,size.X/img.Width, size.Y/img.Height));
            img.setPosition(0, 0);
            img.setScale(size.X, size.Y);
            img.Wrapping = true;
            Game.Drawer.drawImage(img);
        }
    }
}
