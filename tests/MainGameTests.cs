using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace OverscanSniperHD.Tests
{
    /// <summary>
    /// Each test hands Harness.Run a script. Each yield gives control back for updates, and a
    /// yielded null waits exactly one update.
    /// </summary>
    public class MainGameTests
    {
        [Theory]
        [InlineData(Buttons.A, 1)]
        [InlineData(Buttons.Start, 0)]
        public void ClaimControlMapsGamerOneToThePadThatPressed(Buttons button, int index)
        {
            // The first argument is the number of virtual pads. With two pads, the cases check
            // that pad 1 or pad 0 can claim control, whichever presses first.
            Harness.Run(2, (game, pads) => ClaimControl(game, pads[index], button, index));
        }

        private static IEnumerable<object> ClaimControl(Game1 game, VirtualGamePad pad, Buttons button, int index)
        {
            // The gamer is signed in on the same index as the pad, so the claimed control can pick
            // up this gamertag as playerName.
            Gamer.SignedInGamers[(PlayerIndex)index] = new SignedInGamer { Gamertag = "Marksman", PlayerIndex = (PlayerIndex)index };
            yield return Harness.Tap(pad, index, button);
            Assert.Equal(Game1.GameState.MainGame, Harness.State(game));
            // The logical gamer One must map to the physical pad that pressed, not always to
            // PlayerIndex.One.
            Assert.Equal((PlayerIndex)index, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
            Assert.Equal((PlayerIndex)index, Harness.Field<PlayerIndex>(game, "controllingPlayer"));
            Assert.Equal("Marksman", Harness.Field<string>(game, "playerName"));
        }

        [Fact]
        public void StartFadesTheControlsOverlayOutAndBackIn()
        {
            Harness.Run(1, (game, pads) => ControlsOverlay(game, pads[0]));
        }

        private static IEnumerable<object> ControlsOverlay(Game1 game, VirtualGamePad pad)
        {
            var overlay = Harness.Field<GameObject>(game, "mainGUIObj");
            yield return Harness.Enter(game, pad);
            yield return Harness.Hold(pad, 0, Buttons.Start);
            // The fade moves 51 a step. One held update takes the overlay from 255 to 204, and
            // five updates take it to 0.
            Assert.Equal(204, overlay.alpha);
            Assert.True(Harness.Playing("soundControls"));
            pad.Release(Buttons.Start);
            // The pad is released mid-fade, and the fade still runs to the end.
            yield return Harness.Until(() => !Harness.Field<bool>(game, "GUIisUp"));
            Assert.Equal(0, overlay.alpha);
            Assert.True(Harness.Field<bool>(game, "GUIdismissed"));
            // This waits out the first sound so the next Playing check can only pass on a fresh
            // start.
            yield return Harness.Until(() => !Harness.Playing("soundControls"));

            yield return Harness.Hold(pad, 0, Buttons.Start);
            Assert.True(Harness.Playing("soundControls"));
            // Fading back in mirrors the fade out, from 0 to 51 after one update.
            Assert.Equal(51, overlay.alpha);
            pad.Release(Buttons.Start);
            yield return Harness.Until(() => Harness.Field<bool>(game, "GUIisUp"));
            Assert.Equal(255, overlay.alpha);
            Assert.False(Harness.Field<bool>(game, "GUIdismissed"));
        }

        [Fact]
        public void AShowsSnowThenTheNextChannelAndWraps()
        {
            Harness.Run(1, (game, pads) => ChangeChannel(game, pads[0]));
        }

        private static IEnumerable<object> ChangeChannel(Game1 game, VirtualGamePad pad)
        {
            var television = Harness.Field<AnimatingFrame>(game, "televisionFrame");
            var snow = Harness.Field<Texture2D[]>(game, "snow_TV");
            var channels = Harness.Field<Texture2D[]>(game, "channelTextures");
            yield return Harness.Enter(game, pad);
            Assert.Same(channels[0], television.Texture);

            yield return Harness.Hold(pad, 0, Buttons.A);
            Assert.True(Harness.Playing("soundTVNoise"));
            pad.Release(Buttons.A);
            // Each snow texture shows for 3 updates, so 30 updates walk snow[0] to snow[9]. For
            // example, update 7 shows snow[2].
            for (int update = 0; update < 30; update++)
            {
                Assert.Same(snow[update / 3], television.Texture);
                yield return null;
            }
            Assert.False(television.IsAnimating);
            Assert.Same(channels[1], television.Texture);

            // Presses 2 to 8 step through the channels. The eighth lands on channels[8 % 8], which
            // is channels[0], so the eight channels wrap round.
            for (int channel = 2; channel <= 8; channel++)
            {
                yield return Harness.Tap(pad, 0, Buttons.A);
                yield return Harness.Until(() => !television.IsAnimating);
                Assert.Same(channels[channel % 8], television.Texture);
            }
        }

        [Fact]
        public void YShattersTheTelevisionInTheFullVersion()
        {
            Harness.Run(1, (game, pads) => Shoot(game, pads[0]));
        }

        private static IEnumerable<object> Shoot(Game1 game, VirtualGamePad pad)
        {
            Guide.IsTrialMode = false;
            var television = Harness.Field<AnimatingFrame>(game, "televisionFrame");
            var glass = Harness.Field<AnimatingFrame>(game, "glassBreakingFrame");
            var frames = Harness.Field<Texture2D[]>(game, "breakGlassTextures");
            var off = Harness.Field<Texture2D>(game, "tvOffTexture");
            yield return Harness.Enter(game, pad);
            // The shatter is drawn at twice the width of its textures.
            Assert.Equal(2 * frames[0].Width, glass.Rectangle.Width);

            yield return Harness.Hold(pad, 0, Buttons.Y);
            Assert.True(Harness.Playing("soundFireGun"));
            pad.Release(Buttons.Y);
            // There is one shatter texture per update, 225 in all, and the television shows the
            // off texture the whole time.
            for (int frame = 0; frame < 225; frame++)
            {
                Assert.Same(frames[frame], glass.Texture);
                Assert.Same(off, television.Texture);
                // Y again while the shatter plays starts nothing new.
                if (frame == 100)
                {
                    // The fire sound has already stopped, so a second shot would show up as
                    // Playing.
                    Assert.False(Harness.Playing("soundFireGun"));
                    pad.Press(Buttons.Y);
                }
                if (frame == 110)
                {
                    // The press must reach GamePad.GetState, so the silence that follows comes
                    // from the game ignoring Y, not from a lost input.
                    Assert.True(GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Y));
                    Assert.False(Harness.Playing("soundFireGun"));
                    pad.Release(Buttons.Y);
                }
                yield return null;
            }
            Assert.False(glass.IsAnimating);
            // After the shatter the television comes back on channels[0].
            Assert.Same(Harness.Field<Texture2D[]>(game, "channelTextures")[0], television.Texture);
        }

        [Fact]
        public void BOpensHelpAndAOrBReturn()
        {
            Harness.Run(1, (game, pads) => Help(game, pads[0]));
        }

        private static IEnumerable<object> Help(Game1 game, VirtualGamePad pad)
        {
            yield return Harness.Enter(game, pad);
            yield return Harness.Hold(pad, 0, Buttons.B);
            Assert.True(Harness.Playing("soundHelp"));
            Assert.Equal(Game1.GameState.Help, Harness.State(game));
            pad.Release(Buttons.B);
            yield return Harness.Press(game, pad, Buttons.A, Game1.GameState.MainGame);

            // With the overlay down, leaving help fades it back in.
            yield return Harness.Tap(pad, 0, Buttons.Start);
            // The overlay must be fully down before help opens, or the fade-in checked below would
            // prove nothing.
            yield return Harness.Until(() => !Harness.Field<bool>(game, "GUIisUp"));
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.Help);
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.MainGame);
            yield return Harness.Until(() => Harness.Field<bool>(game, "GUIisUp"));
            Assert.Equal(255, Harness.Field<GameObject>(game, "mainGUIObj").alpha);
        }

        [Fact]
        public void BackAsksToExitBReturnsAndAQuits()
        {
            // The quits flag has the harness expect the game to exit. The script's last wait never
            // ends, so only quitting can finish this test.
            Harness.Run(1, (game, pads) => Exit(game, pads[0]), quits: true);
        }

        private static IEnumerable<object> Exit(Game1 game, VirtualGamePad pad)
        {
            yield return Harness.Enter(game, pad);
            yield return Harness.Press(game, pad, Buttons.Back, Game1.GameState.ExitGame);
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.MainGame);
            yield return Harness.Tap(pad, 0, Buttons.Back);
            // Hold is used rather than Press because A here quits, and no state is left to wait
            // for.
            yield return Harness.Hold(pad, 0, Buttons.A);
            yield return Harness.Until(() => false);
        }

        [Fact]
        public void AHeldButtonFiresOnceButTheStartScreenTakesItHeld()
        {
            Harness.Run(1, (game, pads) => HeldButtons(game, pads[0]));
        }

        private static IEnumerable<object> HeldButtons(Game1 game, VirtualGamePad pad)
        {
            // IsAcceptablePad is private and is reached through reflection. With one virtual pad,
            // index 0 passes and index 1 does not.
            var isAcceptablePad = typeof(Game1).GetMethod("IsAcceptablePad", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Assert.True((bool)isAcceptablePad.Invoke(game, new object[] { 0 }));
            Assert.False((bool)isAcceptablePad.Invoke(game, new object[] { 1 }));

            // A held from the start screen on enters the game, and changes no channel there.
            yield return Harness.Hold(pad, 0, Buttons.A);
            Assert.Equal(Game1.GameState.MainGame, Harness.State(game));
            for (int update = 0; update < 10; update++)
                yield return null;
            // The A still held from the start screen counts as no new press, so no channel change
            // starts.
            Assert.False(Harness.Field<AnimatingFrame>(game, "televisionFrame").IsAnimating);
            pad.Release(Buttons.A);

            // Start held fades the overlay out once; it stays down.
            yield return Harness.Hold(pad, 0, Buttons.Start);
            yield return Harness.Until(() => !Harness.Field<bool>(game, "GUIisUp"));
            // Ten more updates with Start still held leave the overlay down, so a held Start
            // toggles it only once.
            for (int update = 0; update < 10; update++)
                yield return null;
            Assert.Equal(0, Harness.Field<GameObject>(game, "mainGUIObj").alpha);
            Assert.True(Harness.Field<bool>(game, "GUIdismissed"));
        }
    }
}
