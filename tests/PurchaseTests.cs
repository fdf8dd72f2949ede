using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace OverscanSniperHD.Tests
{
    /// <summary>
    /// These tests rely on the game starting in trial mode. Only the last part of Buy turns it off.
    /// </summary>
    public class PurchaseTests
    {
        /// <summary>
        /// This replaces whoever is signed in on PlayerIndex.One. mayBuy decides whether the gamer
        /// may purchase content.
        /// </summary>
        private static void SignIn(bool mayBuy)
        {
            var gamer = new SignedInGamer { Gamertag = "Buyer", PlayerIndex = PlayerIndex.One };
            gamer.Privileges.AllowPurchaseContent = mayBuy;
            Gamer.SignedInGamers[PlayerIndex.One] = gamer;
        }

        [Fact]
        public void YInTheTrialOpensTheUpsellScreen()
        {
            Harness.Run(1, (game, pads) => Upsell(game, pads[0]));
        }

        private static IEnumerable<object> Upsell(Game1 game, VirtualGamePad pad)
        {
            yield return Harness.Enter(game, pad);
            yield return Harness.Hold(pad, 0, Buttons.Y);
            // In the trial, Y plays the empty-gun sound and opens the upsell screen instead of the
            // shatter.
            Assert.True(Harness.Playing("soundFireGunEmpty"));
            Assert.Equal(Game1.GameState.Upsell, Harness.State(game));
            Assert.False(Harness.Field<AnimatingFrame>(game, "glassBreakingFrame").IsAnimating);
            pad.Release(Buttons.Y);
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.MainGame);

            // Nobody signed in: no purchase power.
            yield return Harness.Press(game, pad, Buttons.Y, Game1.GameState.Upsell);
            yield return Harness.Press(game, pad, Buttons.A, Game1.GameState.NoPurchasePowerInGame);
            // Without purchase power the Guide stays shut.
            Assert.False(Guide.IsVisible);

            // A gamer who may buy: the marketplace, and back to the game.
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.MainGame);
            SignIn(true);
            yield return Harness.Press(game, pad, Buttons.Y, Game1.GameState.Upsell);
            // X from the upsell screen opens the marketplace through the Guide and goes straight
            // back to the game.
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.MainGame);
            Assert.True(Guide.IsVisible);
        }

        [Fact]
        public void XInTheTrialBuysFromTheGameHelpAndExit()
        {
            Harness.Run(1, (game, pads) => Buy(game, pads[0]));
        }

        private static IEnumerable<object> Buy(Game1 game, VirtualGamePad pad)
        {
            yield return Harness.Enter(game, pad);
            SignIn(true);

            // From the main game, with the overlay down: the marketplace, and the overlay comes back.
            yield return Harness.Tap(pad, 0, Buttons.Start);
            yield return Harness.Until(() => !Harness.Field<bool>(game, "GUIisUp"));
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.MainGame);
            Assert.True(Guide.IsVisible);
            yield return Harness.Until(() => Harness.Field<bool>(game, "GUIisUp"));

            // The Guide flag is cleared before each step, so each assertion that it is visible
            // sees a fresh opening.
            Guide.IsVisible = false;
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.Help);
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.MainGame);
            Assert.True(Guide.IsVisible);

            Guide.IsVisible = false;
            yield return Harness.Press(game, pad, Buttons.Back, Game1.GameState.ExitGame);
            // From the exit screen the marketplace opens, but the game stays on the exit screen.
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.ExitGame);
            Assert.True(Guide.IsVisible);

            // Nobody signed in, or a gamer who may not buy: no purchase power, from each screen.
            Guide.IsVisible = false;
            // A null slot means nobody is signed in.
            Gamer.SignedInGamers[PlayerIndex.One] = null;
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.NoPurchasePowerInGame);
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.MainGame);
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.NoPurchasePowerInGame);
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.MainGame);
            SignIn(false);
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.Help);
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.NoPurchasePowerInGame);
            Assert.False(Guide.IsVisible);

            // The full version has nothing to buy.
            Guide.IsTrialMode = false;
            SignIn(true);
            yield return Harness.Press(game, pad, Buttons.B, Game1.GameState.MainGame);
            // X does nothing in the full version: the state is unchanged and no Guide opens.
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.MainGame);
            Assert.False(Guide.IsVisible);
        }

        [Fact]
        public void NoPurchasePowerOffersASignInThenTheMarketplace()
        {
            Harness.Run(1, (game, pads) => NoPurchasePower(game, pads[0]));
        }

        private static IEnumerable<object> NoPurchasePower(Game1 game, VirtualGamePad pad)
        {
            yield return Harness.Enter(game, pad);

            // Nobody signed in: the sign-in prompt opens and the game returns at once.
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.NoPurchasePowerInGame);
            yield return Harness.Press(game, pad, Buttons.A, Game1.GameState.MainGame);
            Assert.True(Guide.IsVisible);

            // A gamer who may buy: the screen waits for the Guide to close, then the marketplace opens.
            Guide.IsVisible = false;
            yield return Harness.Press(game, pad, Buttons.X, Game1.GameState.NoPurchasePowerInGame);
            // The sign-in happens while the no-purchase-power screen is up. A then finds a gamer
            // who may buy.
            SignIn(true);
            yield return Harness.Press(game, pad, Buttons.A, Game1.GameState.NoPurchasePowerInGame);
            Assert.True(Guide.IsVisible);
            // Ten updates with the Guide still visible show that the screen waits on the Guide,
            // not on a fixed delay.
            for (int update = 0; update < 10; update++)
                yield return null;
            Assert.Equal(Game1.GameState.NoPurchasePowerInGame, Harness.State(game));
            Guide.IsVisible = false;
            yield return Harness.Until(() => Harness.State(game) == Game1.GameState.MainGame);
            // Once the Guide closes, the game returns and opens it again for the marketplace.
            Assert.True(Guide.IsVisible);
        }
    }
}
