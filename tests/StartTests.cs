using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace OverscanSniperHD.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartLoadsEverythingAndPulsesTheStartButton()
        {
            // No pads are needed, because nothing is pressed on the start screen.
            Harness.Run(0, (game, pads) => Script(game));
        }

        private static IEnumerable<object> Script(Game1 game)
        {
            var graphics = Harness.Field<GraphicsDeviceManager>(game, "graphics");
            Assert.True(graphics.IsFullScreen);
            Assert.Equal(1920, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(1080, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            // The 225 glass textures match the 225 updates the shatter takes.
            Assert.Equal(225, Harness.Field<Texture2D[]>(game, "breakGlassTextures").Length);
            Assert.NotNull(Harness.Field<Texture2D>(game, "tvOffTexture"));
            Assert.True(Harness.Playing("soundGameLoaded"));
            Assert.Equal(Game1.GameState.GetPlayerInput, Harness.State(game));

            // The button starts at 255 and falls by 5 an update to 55, then climbs back.
            var button = Harness.Field<GameObject>(game, "startButtonObj");
            int previous = button.alpha;
            yield return null;
            int step = button.alpha - previous;
            // Only the size of the first step is checked. The turning points below fix the
            // direction.
            Assert.Equal(5, System.Math.Abs(step));
            yield return Harness.Until(() => button.alpha == 55);
            yield return null;
            // One update after the floor of 55 the alpha is 60, so it turns there. Likewise it
            // reads 250 one update after reaching 255.
            Assert.Equal(60, button.alpha);
            yield return Harness.Until(() => button.alpha == 255);
            yield return null;
            Assert.Equal(250, button.alpha);
        }
    }
}
