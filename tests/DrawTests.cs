/*
 * Drives the real game through its trial and full-version screens by tapping buttons on one
 * virtual pad, and after each step renders the game's own Draw off screen and samples single
 * pixels. The expected colours come from the game's flat placeholder textures: Texel reads a
 * texture's colour, Over blends it onto the colour beneath, and AssertNear compares the result
 * with the drawn pixel. The script runs inside Harness.Run, and each yield waits on the game's
 * updates.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace OverscanSniperHD.Tests
{
    public class DrawTests
    {
        [Fact]
        public void EachScreenDrawsItsPicturesOverTheRoom()
        {
            // One virtual pad is attached, and the harness steps the script once an update, after
            // the game's own Update.
            Harness.Run(1, (game, pads) => Screens(game, pads[0]));
        }

        private static IEnumerable<object> Screens(Game1 game, VirtualGamePad pad)
        {
            Color room = Texel(game, "backgroundScreenRoom");
            // Integer halving of each channel, so a room red of 200 gives 25600 / 255 = 100; the
            // alpha is dropped, so the colour is opaque.
            Color dimmed = new Color(room.R * 128 / 255, room.G * 128 / 255, room.B * 128 / 255);
            var corner = new Point(10, 10);
            yield return Harness.Enter(game, pad);

            // Trial: the trial crosshair over the room and television, the trial controls on top.
            var frame = Render(game);
            AssertNear(Over(Texel(game, "backgroundCrosshairTrial"), room), frame, corner);
            // At the television's centre the crosshair lies over the first channel texture, not
            // over the room.
            AssertNear(Over(Texel(game, "backgroundCrosshairTrial"), Texel(game, "channelTextures")), frame, Harness.Field<AnimatingFrame>(game, "televisionFrame").Rectangle.Center);
            AssertNear(Texel(game, "mainGUITrial"), frame, Harness.Field<GameObject>(game, "mainGUIObj").rectangle.Center);

            // Dialogs are centred over the dimmed room; the exit box in the trial over the room as it is.
            yield return Harness.Tap(pad, 0, Buttons.B);
            AssertDialog(game, "helpScreen", dimmed);
            yield return Harness.Tap(pad, 0, Buttons.X);
            AssertDialog(game, "noPuchasePowerSigninBox", dimmed);
            yield return Harness.Tap(pad, 0, Buttons.B);
            yield return Harness.Tap(pad, 0, Buttons.Y);
            AssertDialog(game, "upsellScreen", dimmed);
            yield return Harness.Tap(pad, 0, Buttons.B);
            yield return Harness.Tap(pad, 0, Buttons.Back);
            AssertDialog(game, "exitBoxTrial", room);

            // The full version: its own crosshair, controls and exit box.
            Guide.IsTrialMode = false;
            AssertDialog(game, "exitBox", room);
            yield return Harness.Tap(pad, 0, Buttons.B);
            frame = Render(game);
            AssertNear(Over(Texel(game, "backgroundCrosshair"), room), frame, corner);
            AssertNear(Texel(game, "mainGUI"), frame, Harness.Field<GameObject>(game, "mainGUIObj").rectangle.Center);
        }

        /// <summary>The dialog is drawn in the centre of the screen, over the room as given.</summary>
        private static void AssertDialog(Game1 game, string dialog, Color room)
        {
            var frame = Render(game);
            // (960, 540) is the centre of the 1920 by 1080 frame; (10, 10) is a corner the dialog
            // does not cover.
            AssertNear(Texel(game, dialog), frame, new Point(960, 540));
            AssertNear(room, frame, new Point(10, 10));
        }

        /// <summary>The colour of a placeholder texture, which is flat; the first of an array.</summary>
        private static Color Texel(Game1 game, string field)
        {
            object value = Harness.Field<object>(game, field);
            // The field holds either one texture or an array of them, and an array gives its
            // element 0.
            var texture = value as Texture2D ?? ((Texture2D[])value)[0];
            var texel = new Color[1];
            // Only the top-left texel is read, which stands for the whole texture because the
            // placeholder is flat.
            texture.GetData(0, new Rectangle(0, 0, 1, 1), texel, 0, 1);
            return texel[0];
        }

        private static Color Over(Color source, Color destination)
        {
            // A straight alpha blend that gives an opaque colour: a source red of 255 with alpha
            // 128 over a red of 0 gives 32640 / 255 = 128.
            return new Color((source.R * source.A + destination.R * (255 - source.A)) / 255,
                             (source.G * source.A + destination.G * (255 - source.A)) / 255,
                             (source.B * source.A + destination.B * (255 - source.A)) / 255);
        }

        private static void AssertNear(Color expected, Color[] frame, Point at)
        {
            // The frame is stored row by row, 1920 pixels a row; alpha is not compared, and each
            // channel may be off by up to 2 to absorb rounding.
            Color actual = frame[at.Y * 1920 + at.X];
            Assert.True(Math.Abs(expected.R - actual.R) <= 2 && Math.Abs(expected.G - actual.G) <= 2 && Math.Abs(expected.B - actual.B) <= 2,
                        "expected " + expected + " at " + at + ", drawn " + actual);
        }

        /// <summary>Runs the game's own Draw into a picture of the 1920 by 1080 back buffer.</summary>
        private static Color[] Render(Game1 game)
        {
            using (var target = new RenderTarget2D(game.GraphicsDevice, 1920, 1080))
            {
                game.GraphicsDevice.SetRenderTarget(target);
                // Draw is protected, so it is called through reflection with an empty GameTime,
                // and it draws into the target instead of the window.
                typeof(Game1).GetMethod("Draw", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game, new object[] { new GameTime() });
                // Unbinding the target sends later drawing back to the back buffer for the game's
                // own frames.
                game.GraphicsDevice.SetRenderTarget(null);
                var frame = new Color[1920 * 1080];
                target.GetData(frame);
                return frame;
            }
        }
    }
}
