/*
 * Plays local games end to end through GameDriver. Each test builds a fresh GameControl, runs
 * frames, presses the left button at surface pixels or at world points turned into pixels, and
 * reads private game fields by reflection to check forts, shells, turns, crates, panels and the
 * camera. Seed fixes the random draws of the coming turn changes, so a test that depends on wind
 * or crates calls it before the shots whose turn changes it is meant for. One test needs no driver
 * and builds the nested Settings type straight from a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Canon;
using Xunit;

namespace Tests
{
    public class LocalGameTests
    {
        /// <summary>
        /// Counts the solid terrain pixels in the half-open box x0 to x1 by y0 to y1; for 250..400
        /// by 300..340 that is at most 150 * 40 = 6000.
        /// </summary>
        static int SolidPixels(Terrain t, int x0, int x1, int y0, int y1)
        {
            int n = 0;
            for (int x = x0; x < x1; x++)
                for (int y = y0; y < y1; y++)
                    n += t.getPixel(x, y) ? 1 : 0;
            return n;
        }

        [Fact]
        public void StartsMap4WithTwoFortsOnItsTerrain()
        {
            using (GameDriver g = new GameDriver())
            {
                Assert.Equal(new[] { "Player 1", "Player 2" }, g.Players.Select(p => p.Name));
                Assert.Equal(new float[] { 110, 256, 310, 256 }, new[] { g.Players[0].X, g.Players[0].Y, g.Players[1].X, g.Players[1].Y });
                Assert.Equal(1280, g.Game.Terrain.Width);
                Assert.False(g.Game.Terrain.getPixel(700, 299));
                Assert.True(g.Game.Terrain.getPixel(700, 300));
                Assert.NotNull(g.Get<ChtiCanon.CanonAudio.Sound>("bgMusic"));
                Assert.Same(g.Players[0], g.Game.CameraFollows);
                Assert.True(g.Players[0].CanFire);
            }
        }

        [Fact]
        public void AimPressHoldReleaseFiresAShellThatHitsAFort()
        {
            using (GameDriver g = new GameDriver())
            {
                Player a = g.Players[0], b = g.Players[1];
                a.SelectedGun = 1;
                // The count of the ground under and around the second fort is taken before the
                // shot, so that a crater shows as a smaller count afterwards.
                int ground = SolidPixels(g.Game.Terrain, 250, 400, 300, 340);
                g.AimAt(340, 280);
                Assert.Equal(0, a.ShotAngle, 3);
                g.Press();
                // The press frame and 99 held frames make 100 frames with no shell yet. The next
                // frame fires it at full charge without any release, and the selected gun's count
                // has already dropped by then.
                g.Frames(99);
                Assert.Null(a.Missile);
                g.Frames(1);
                Assert.NotNull(a.Missile);
                Assert.Same(a.Missile, g.Game.CameraFollows);
                Assert.Equal(9, a.GunCount[1]);
                g.Release();
                // Runs frames until the shell has exploded and the player holds no missile.
                while (a.Missile != null)
                    g.Frames(1);
                Assert.True(b.Life < 100 - 15, "direct hit and blast: " + b.Life);
                Assert.Equal(100, a.Life);
                Assert.True(SolidPixels(g.Game.Terrain, 250, 400, 300, 340) < ground);
            }
        }

        [Fact]
        public void TurnPassesAfter120FramesWithNewWindOrAfterFollowingACrate()
        {
            using (GameDriver g = new GameDriver())
            {
                Player a = g.Players[0], b = g.Players[1];
                // Seed(false) makes the next turn change drop no crate. draws repeats the same
                // sequence, so the first two values give the expected wind: for example, a first
                // draw of 0.25 gives a direction of 0.25 * 2π = π/2.
                Random draws = GameDriver.Seed(false);
                g.Fire(140, 440, 1);
                // The turn has not passed 119 frames after the explosion; the 120th frame passes
                // it.
                g.Frames(119);
                Assert.False(b.CanFire);
                g.Frames(1);
                Assert.True(b.CanFire);
                Assert.Same(b, g.Game.CameraFollows);
                Assert.Equal((float)draws.NextDouble() * 2f * (float)Math.PI, g.Game.WindDirection);
                Assert.Equal((float)draws.NextDouble(), g.Game.WindForce);

                // This reseeds for the second turn change so that it drops a crate. The camera
                // follows the crate rather than the next player, and the turn comes back to a only
                // 180 frames later, with the crate's bottom resting between y 296 and 320.
                GameDriver.Seed(true);
                g.Fire(340, 440, 1);
                g.Frames(120);
                Caisse crate = Assert.IsType<Caisse>(g.Game.CameraFollows);
                Assert.False(a.CanFire);
                g.Frames(180);
                Assert.True(a.CanFire);
                Assert.Same(a, g.Game.CameraFollows);
                Assert.InRange(crate.Y + crate.Height, 296, 320);
            }
        }

        [Fact]
        public void GunPanelSelectsAWeaponAndStaysOpenWhileItIsOut()
        {
            using (GameDriver g = new GameDriver())
            {
                Player a = g.Players[0];
                // Two turn changes happen in this test, and neither drops a crate, so no crate
                // takes the camera or holds back a turn.
                GameDriver.Seed(false, false);
                CanonInterface.GunPanel panel = g.Get<CanonInterface.GunPanel>("gunPanel");
                g.Click(619, 45);
                Assert.True(panel.Open);
                // The panel is given 60 frames to slide in before a weapon cell can be hit.
                g.Frames(60);
                // The cells are 64 pixels wide and start at 640 - 256 = 384, so the centre of cell
                // 3 is 384 + 192 + 32 = 608. The weapon is chosen on the press, and the panel
                // closes on the release.
                g.Point(640 - 256 + 3 * 64 + 32, 92);
                g.Press();
                Assert.Equal(3, a.SelectedGun);
                g.Release();
                Assert.False(panel.Open);

                // A full-charge shot of weapon 3, the last one left, is fired far to the upper
                // right. After two turns the panel has reopened by itself, and a click elsewhere
                // leaves it open; only choosing weapon 0, at 384 + 32 = 416, closes it.
                g.Fire(1000, -300, 99);
                Assert.Equal(0, a.GunCount[3]);
                g.Frames(120);
                g.Fire(340, 440, 1);
                g.Frames(120);
                Assert.True(a.CanFire);
                Assert.True(panel.Open);
                g.Click(300, 200);
                Assert.True(panel.Open);
                g.Frames(60);
                g.Click(640 - 256 + 32, 92);
                Assert.Equal(0, a.SelectedGun);
                Assert.False(panel.Open);
            }
        }

        [Fact]
        public void AShellHittingACrateAddsItsWeapon()
        {
            using (GameDriver g = new GameDriver())
            {
                List<Caisse> crates = g.Get<List<Caisse>>("crateList");
                // A crate holding weapon 2 is placed between the forts, in the path of the
                // full-charge shot. The shell hits the crate: the crate leaves the list, the
                // shooter gets that weapon, and the other fort stays untouched.
                crates.Add(new Caisse(g.Game, 200, 236, 2));
                g.Fire(340, 280, 99);
                Assert.Empty(crates);
                Assert.Equal(5, g.Players[0].GunCount[2]);
                Assert.Equal(100, g.Players[1].Life);
            }
        }

        [Fact]
        public void CameraStaysInsideTheTerrainAndZoomShowsTheWholeMap()
        {
            using (GameDriver g = new GameDriver())
            {
                g.Frames(200);
                // After 200 frames the camera has settled at the terrain's left edge, so world x 0
                // falls on screen x 0.
                Assert.Equal(0, g.Screen(0, 0).X);
                // The button at 619,15 toggles the zoomed-out view. Once zoomed out, the world
                // corner 1280,720 lands within a pixel of the screen corner 640,360, so the whole
                // map shows at half scale; a second click zooms back in.
                g.Click(619, 15);
                g.Frames(200);
                Assert.InRange(g.Screen(1280, 720).X, 639, 641);
                Assert.InRange(g.Screen(1280, 720).Y, 359, 361);
                g.Click(619, 15);
                g.Frames(200);
                Assert.Equal(0, g.Screen(0, 0).X);
            }
        }

        [Fact]
        public void PlayerPanelButtonSlidesTheList()
        {
            using (GameDriver g = new GameDriver())
            {
                CanonInterface.PlayerStatIndicator list = g.Get<CanonInterface.PlayerStatIndicator>("indicator");
                // The button at 12,88 slides the player list to x -80 over 60 frames, and a second
                // click slides it back to 0.
                g.Click(12, 88);
                g.Frames(60);
                Assert.Equal(-80, list.pos.X, 1);
                g.Click(12, 88);
                g.Frames(60);
                Assert.Equal(0, list.pos.X, 1);
            }
        }

        [Fact]
        public void AFortFallsAndTiltsWhereTheGroundIsCleared()
        {
            using (GameDriver g = new GameDriver())
            {
                Player b = g.Players[1];
                // A hole is dug under the second fort: columns 290 to 339 are cleared down to y
                // 340 and columns 340 to 389 down to y 380. The uneven floor is what makes the
                // fort tilt as well as fall.
                for (int x = 290; x < 390; x++)
                    for (int y = 300; y < (x < 340 ? 340 : 380); y++)
                        g.Game.Terrain.clearPixel(x, y);
                g.Fire(140, 440, 1);
                g.Frames(100);
                Assert.True(b.Y > 256, "fell: " + b.Y);
                Assert.True(b.Angle != 0, "tilted: " + b.Angle);
            }
        }

        [Fact]
        public void SettingsRejectsAMapFileWhoseRootIsNotMap()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<level width=\"640\" height=\"360\" />");
            Type settings = typeof(Game).GetNestedType("Settings", BindingFlags.NonPublic);
            // Settings is built by reflection, so its exception comes wrapped in a
            // TargetInvocationException, and the message is read from the inner one.
            Exception e = Assert.Throws<TargetInvocationException>(() => Activator.CreateInstance(settings, file));
            Assert.Equal("Invalid root", e.InnerException.Message);
            File.Delete(file);
        }

        [Fact]
        public void APressDraggedOutOfAButtonAndReleasedNeverClicksIt()
        {
            using (GameDriver g = new GameDriver())
            {
                // The press starts on the zoom button but is dragged to 300,200 before the
                // release. Neither the zoom toggles nor a shell is fired.
                g.Point(619, 15);
                g.Press();
                g.Point(300, 200);
                g.Frames(1);
                g.Release();
                Assert.False(g.Get<bool>("dezoom"));
                Assert.Null(g.Players[0].Missile);
            }
        }
    }
}
