/*
 * A 64-pixel square crate that moves with the shared rectangle physics at double weight and stores
 * a gun index in ContainedGun.
 */
namespace Canon
{
    class Caisse:RectangularObject
    {
        private CanonGfx.Image img;
        public int ContainedGun;

        public Caisse(Game g, float x, float y,int armeContenue):base(g.Terrain)
        {
            X = x;
            Y = y;
            Weight = 2;
            Width = Height = 64;
            ContainedGun = armeContenue;
            if (img == null)
                img = Game.Drawer.createImage("caisse.png", 64, 64);
        }

        public override void handle(bool usePhysics)
        {
            // The terrain treats points above its top edge as solid, so the crate is pushed down 4
            // units per call until it is inside the field.
            if (Y < 0)
                Y += 4;
            base.handle(usePhysics);
        }

        public override void draw()
        {
            img.setPosition(X, Y);
            img.Angle = Angle;
            Game.Drawer.drawImage(img);
        }
    }
}
