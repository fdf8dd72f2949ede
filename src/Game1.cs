/*
 * Runs the game as a state machine. Update polls all four gamepads, treats a button as pressed
 * only on the frame it goes from released to pressed, and moves between a start screen, the main
 * room, and help, purchase and exit dialogs. In the main room, ChangeChannel plays snow frames on
 * a television before showing the next channel, and BreakGlass plays a glass-shattering sequence
 * over it. Both advance one step per Update through shared AnimatingFrame objects. Draw branches
 * on the same state field to layer the textures for the current screen, and trial mode swaps some
 * textures and sends several buttons to upsell and marketplace screens.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace OverscanSniperHD
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Screens that both the Update switch and Draw branch on. GetPlayerInput is set in
        /// Initialize, and the other states are only entered once MainGame has been reached.
        /// </summary>
        public enum GameState
        {
            GetPlayerInput,
            MainGame,
            Help,
            NoPurchasePowerInGame,
            Upsell,
            ExitGame,
        } 

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Texture2D startBackground;
        Rectangle backgroundRectangle;

        /// <summary>
        /// Current screen. Update can assign it several times in one frame, because the per-pad
        /// loops keep running after a change, so the last assignment in a frame is the one Draw
        /// sees.
        /// </summary>
        GameState state;
        GamePadState gamePadState;
        /// <summary>
        /// Row 0 holds this frame's state and row 1 the previous frame's state, one column per
        /// player index 0 to 3. A press counts only when row 0 reads Pressed and row 1 reads
        /// Released.
        /// </summary>
        GamePadState[,] myGamePadStates;

        Texture2D startButton;
        GameObject startButtonObj;

        Texture2D mainGUI, mainGUITrial;
        GameObject mainGUIObj;

        Texture2D backgroundCrosshair, backgroundCrosshairTrial, backgroundScreenRoom;

        /// <summary>
        /// GUIisUp tells whether the controls overlay is showing, and GUIdismissed whether it has
        /// been asked to leave. Together they pick whether FadeAway or FadeIn runs, and both are
        /// passed by reference so the GameObject can change them.
        /// </summary>
        bool GUIisUp, GUIdismissed;

        Texture2D exitBox, exitBoxTrial, noPuchasePowerSigninBox, upsellScreen, helpScreen;

        /// <summary>
        /// Set from whichever pad pressed A or Start on the start screen. gamer and playerName come
        /// from the profile signed in on that pad, if any.
        /// </summary>
        PlayerIndex controllingPlayer;
        SignedInGamer gamer;
        string playerName;

        Texture2D[] snow_TV, channelTextures, breakGlassTextures;
        /// <summary>
        /// Index into channelTextures of the channel the television returns to after snow or a
        /// shatter. It wraps from 7 back to 0.
        /// </summary>
        int channelIndex;

        Texture2D tvOffTexture;

        /// <summary>
        /// Each frame keeps its own TextureIndex, Framecounter and IsAnimating and IsDoneAnimating
        /// flags, which ChangeChannel and BreakGlass step through once per Update.
        /// </summary>
        AnimatingFrame televisionFrame, glassBreakingFrame;

        /// <summary>
        /// Static and created once in LoadContent. Cues are played through the sound bank, and the
        /// engine is updated at the end of every Update.
        /// </summary>
        static AudioEngine audio;
        static WaveBank OverscanSniperWavebank;
        static SoundBank OverscanSniperSoundbank;

        /// <summary>
        /// Raised when the sign-in Guide is opened from the no-purchase-power dialog, and cleared
        /// once the purchase attempt is either handed to the marketplace or abandoned.
        /// </summary>
        bool intentToBuyGame;

        public Game1()
        {
            
            graphics = new GraphicsDeviceManager(this);

            Content.RootDirectory = "Content";
            // The gamer services component is what makes Guide, Gamer.SignedInGamers and
            // LogicalGamer usable in Update.
            Components.Add(new GamerServicesComponent(this));

            // The back buffer is asked for at 1920 by 1080. Drawing uses backgroundRectangle,
            // which is taken from the start screen texture's size, not from these values.
            graphics.PreferredBackBufferWidth = 1920;
            graphics.PreferredBackBufferHeight = 1080;
            graphics.IsFullScreen = true;
        }

        protected override void Initialize()
        {
            state = GameState.GetPlayerInput;
            // Both rows start as default states, which read as disconnected, so IsAcceptablePad
            // rejects every pad until the first poll in Update.
            myGamePadStates = new GamePadState[2,4];
            GUIisUp = true;
            GUIdismissed = false;
           
            // The arrays are sized here because base.Initialize calls LoadContent, which fills
            // each array by its Length. Creating them after that call would leave LoadContent with
            // null arrays.
            snow_TV = new Texture2D[10];
            channelTextures = new Texture2D[8];
            breakGlassTextures = new Texture2D[225];
            
            base.Initialize();
        }
        
        protected override void LoadContent()
       {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            startBackground = Content.Load<Texture2D>(@"Background\Screen_PressAToStart");
            
            // Every full-screen draw and every dialog centring uses this rectangle, so the start
            // screen texture's dimensions set the layout for all screens.
            backgroundRectangle = new Rectangle(0, 0,
                                                startBackground.Width,
                                                startBackground.Height);

            noPuchasePowerSigninBox = Content.Load<Texture2D>(@"DialogBoxes\Image_PurchasePower");

            exitBox = Content.Load<Texture2D>(@"DialogBoxes\Image_ExitConfirmation");
            exitBoxTrial = Content.Load<Texture2D>(@"DialogBoxes\Image_ExitConfirmation_Trial");
            upsellScreen = Content.Load<Texture2D>(@"DialogBoxes\Image_UpSell");

            mainGUI = Content.Load<Texture2D>(@"Background\Image_Controls");
            mainGUITrial = Content.Load<Texture2D>(@"Background\Image_Controls_Trial");
            // The controls overlay is built from the full-version texture. In trial mode Draw
            // substitutes mainGUITrial but keeps this object's rectangle, color and alpha.
            mainGUIObj = new GameObject( mainGUI,
                                         startBackground,
                                         backgroundRectangle);

            backgroundCrosshair = Content.Load<Texture2D>(@"Background\Image_Crosshair");
            backgroundCrosshairTrial = Content.Load<Texture2D>(@"Background\Image_Crosshair_Trial");
            backgroundScreenRoom = Content.Load<Texture2D>(@"Background\Screen_Room");

            startButton = Content.Load<Texture2D>(@"Image_PressAToStart");
            startButtonObj = new GameObject( startButton,
                                             startBackground,
                                             backgroundRectangle);

            helpScreen = Content.Load<Texture2D>(@"DialogBoxes\Image_Help");
           
            // Asset names are built by appending the loop index, so ten snow frames numbered 0 to
            // 9 must exist. The channel loop needs 0 to 7 and the glass loop 0 to 224, or
            // Content.Load throws.
            for (int i = 0; i < snow_TV.Length; i++)
            {
                snow_TV[i] = Content.Load<Texture2D>(@"TelevisionSnow\TVNoise_" + i);
            }

            for (int i = 0; i < channelTextures.Length; i++)
            {
                channelTextures[i] = Content.Load<Texture2D>(@"TelevisionChannels\Image_Channel" + i);
            }

            tvOffTexture = Content.Load<Texture2D>(@"TelevisionChannels\Image_Channel_Off");

            for (int i = 0; i < breakGlassTextures.Length; i++)
            {
                breakGlassTextures[i] = Content.Load<Texture2D>(@"BreakingGlass\GlassBreak_Optimized_" + i);
            }

            // Starts on channel 0, which matches channelIndex's default of 0, so the first A press
            // moves to channel 1.
            televisionFrame = new AnimatingFrame( channelTextures[0],
                                                  backgroundRectangle,
                                                  backgroundCrosshair.Width);

            glassBreakingFrame = new AnimatingFrame( breakGlassTextures[0],
                                                     backgroundRectangle,
                                                     backgroundCrosshair.Width);

            // nicely position the image of the glass window shattering animation spritesheet
            int xNewLeft = backgroundRectangle.Left + 100;
            int yNewTop = backgroundRectangle.Top + 200;
            // Replaces the rectangle the constructor set. For a 256 by 256 frame and a rectangle
            // at the origin, the glass is drawn 512 by 512 with its top-left at (100, 200).
            glassBreakingFrame.Rectangle = new Rectangle(xNewLeft,
                                                         yNewTop,
                                                         breakGlassTextures[0].Width * 2,
                                                         breakGlassTextures[0].Height * 2);
            
            // These XACT files are opened by path relative to the working directory rather than
            // through the ContentManager, so they sit under Content\Sound next to the compiled
            // content.
            audio = new AudioEngine(@"Content\Sound\OverscanSniperHD.xgs");
            OverscanSniperWavebank = new WaveBank(audio, @"Content\Sound\OverscanSniperWB.xwb");
            OverscanSniperSoundbank = new SoundBank(audio, @"Content\Sound\OverscanSniperSB.xsb");
            
            OverscanSniperSoundbank.PlayCue("soundGameLoaded");
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Row 0 must be filled before the switch, because every edge test and IsAcceptablePad
            // read it.
            for (int i = 0; i < 4; i++)
                myGamePadStates[0, i] = GamePad.GetState((PlayerIndex)i);

            gamePadState = GamePad.GetState(controllingPlayer);

            switch (state)
            {
                case GameState.GetPlayerInput:

                    // Pulse runs every frame on the start screen, and its results reach Draw
                    // through startButtonObj's alpha and color.
                    startButtonObj.Pulse();

                    // Unlike other states, this reads the live pad state instead of checking for
                    // an edge. The loop does not stop at the first match, so if pads 0 and 2 both
                    // press in one frame, pad 2 becomes the controlling player. The button that
                    // started the game is copied into row 1 at the end of this frame, so holding
                    // it does not also trigger an action on the first MainGame frame.
                    for (int i = 0; i < 4; i++)
                    {   
                        if ( (IsAcceptablePad(i) == true) &&
                             ((GamePad.GetState((PlayerIndex)i).Buttons.Start == ButtonState.Pressed) || 
                              (GamePad.GetState((PlayerIndex)i).Buttons.A == ButtonState.Pressed)) )
                        {
                            LogicalGamer.SetPlayerIndex(LogicalGamerIndex.One, (PlayerIndex)i);
                            controllingPlayer = LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
                            // Null when no profile is signed in on that pad, in which case
                            // playerName keeps its earlier value.
                            gamer = Gamer.SignedInGamers[controllingPlayer];
                            if (gamer != null) playerName = gamer.Gamertag;
                            state = GameState.MainGame;
                        }
                    }
                    break;

                case GameState.MainGame:

                    // Each pad is handled independently, so any connected pad that is not a guitar
                    // can control the room, not only the controlling player's pad.
                    for (int i = 0; i < 4; i++)
                    {
                        // closes controls box
                        if (IsAcceptablePad(i) && GUIisUp == true)
                        {
                            
                            // Example: Start is held on pad 1 for three frames. Only the first
                            // frame has row 0 Pressed and row 1 Released, so the overlay is
                            // dismissed once, not three times.
                            if ((myGamePadStates[0, i].Buttons.Start == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.Start == ButtonState.Released))
                            {
                                
                                GUIdismissed = true;
                                OverscanSniperSoundbank.PlayCue("soundControls");
                            }
                        }

                        // opens controls box
                        if (IsAcceptablePad(i) == true && GUIisUp == false)
                        {
                            if ((myGamePadStates[0, i].Buttons.Start == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.Start == ButtonState.Released))
                            {
                                GUIdismissed = false;
                                OverscanSniperSoundbank.PlayCue("soundControls");
                            }
                        }

                        // back button for main game, exits game
                        if (IsAcceptablePad(i) == true)
                        {
                            if ((myGamePadStates[0, i].Buttons.Back == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.Back == ButtonState.Released))
                            {
                                state = GameState.ExitGame;
                            }
                        }

                        // change channel on TV
                        if (IsAcceptablePad(i) == true)
                        {
                            // Setting IsAnimating while snow is already running does not restart
                            // it, because ChangeChannel continues from its current TextureIndex.
                            if ((myGamePadStates[0, i].Buttons.A == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.A == ButtonState.Released))
                            {
                                OverscanSniperSoundbank.PlayCue("soundTVNoise");
                                televisionFrame.IsAnimating = true;
                            }
                        }

                        // Trial mode replaces glass breaking with a marketplace button on X and an
                        // upsell screen on Y. B opens help in both modes.
                        if (Guide.IsTrialMode == true)
                        {
                            if (IsAcceptablePad(i) == true)
                            {
                                if ((myGamePadStates[0, i].Buttons.X == ButtonState.Pressed) &&
                                    (myGamePadStates[1, i].Buttons.X == ButtonState.Released))
                                {
                                    GUIdismissed = false;

                                    // Purchase rights are checked for the profile on the pad that
                                    // pressed X, not for the controlling player.
                                    var signedInGamer = Gamer.SignedInGamers[(PlayerIndex)i];
                                    if ((signedInGamer != null) && (signedInGamer.Privileges.AllowPurchaseContent))
                                    {
                                        // The marketplace is only requested while no Guide is
                                        // open. Otherwise the press is dropped and must be
                                        // repeated.
                                        if (Guide.IsVisible == false)
                                            Guide.ShowMarketplace(signedInGamer.PlayerIndex);
                                    }
                                    else
                                        state = GameState.NoPurchasePowerInGame;
                                }
                            }

                            if (IsAcceptablePad(i) == true)
                            {
                                if ((myGamePadStates[0, i].Buttons.B == ButtonState.Pressed) &&
                                    (myGamePadStates[1, i].Buttons.B == ButtonState.Released))
                                {
                                    OverscanSniperSoundbank.PlayCue("soundHelp");
                                    state = GameState.Help;
                                }
                            }

                            if (IsAcceptablePad(i) == true)
                            {
                                if ((myGamePadStates[0, i].Buttons.Y == ButtonState.Pressed) &&
                                    (myGamePadStates[1, i].Buttons.Y == ButtonState.Released))
                                {
                                    OverscanSniperSoundbank.PlayCue("soundFireGunEmpty");
                                    state = GameState.Upsell;
                                }
                            }
                        }

                        else if (Guide.IsTrialMode == false)
                        {
                            if (IsAcceptablePad(i) == true)
                            {
                                if ((myGamePadStates[0, i].Buttons.B == ButtonState.Pressed) &&
                                    (myGamePadStates[1, i].Buttons.B == ButtonState.Released))
                                {
                                    OverscanSniperSoundbank.PlayCue("soundHelp");
                                    state = GameState.Help;
                                }

                            }

                            // break glass on tv set
                            if (IsAcceptablePad(i) == true)
                            {
                                
                                // The IsAnimating check stops a second Y press from restarting the
                                // shatter midway.
                                if ((myGamePadStates[0, i].Buttons.Y == ButtonState.Pressed) &&
                                    (myGamePadStates[1, i].Buttons.Y == ButtonState.Released) &&
                                    (glassBreakingFrame.IsAnimating == false))
                                {
                                    OverscanSniperSoundbank.PlayCue("soundFireGun");
                                    glassBreakingFrame.IsAnimating = true;
                                }
                            }
                        }
                    }

                    // At most one of these two conditions can hold in a frame. A dialog that
                    // returns here with GUIdismissed cleared and GUIisUp false makes FadeIn bring
                    // the controls overlay back.
                    if (GUIisUp == true && GUIdismissed == true)
                        mainGUIObj.FadeAway(ref GUIisUp, ref GUIdismissed);

                    if (GUIisUp == false && GUIdismissed == false)
                        mainGUIObj.FadeIn(ref GUIisUp, ref GUIdismissed);

                    // ChangeChannel runs before BreakGlass. When both are active in the same
                    // frame, BreakGlass's off texture overwrites the snow frame, so the television
                    // stays off for the whole shatter.
                    if (televisionFrame.IsAnimating == true)
                    {
                        ChangeChannel(snow_TV);
                    }
                    // Each finish flag is set and cleared within the same Update, so Draw never
                    // sees it true.
                    if (televisionFrame.IsDoneAnimating == true)
                        televisionFrame.IsDoneAnimating = false;

                    if (glassBreakingFrame.IsAnimating == true)
                    {
                        BreakGlass(breakGlassTextures);
                    }
                    if (glassBreakingFrame.IsDoneAnimating == true)
                        glassBreakingFrame.IsDoneAnimating = false;

                    break;

                // B and A both close help and clear GUIdismissed, which brings the controls
                // overlay back.
                case GameState.Help:

                    for (int i = 0; i < 4; i++)
                    {
                        if (IsAcceptablePad(i) == true)
                        {
                            if ((myGamePadStates[0, i].Buttons.B == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.B == ButtonState.Released))
                            {
                                GUIdismissed = false;
                                state = GameState.MainGame;
                            }
                        }

                        if ((IsAcceptablePad(i) == true) &&
                            ((myGamePadStates[0, i].Buttons.A == ButtonState.Pressed) &&
                            (myGamePadStates[1, i].Buttons.A == ButtonState.Released)))
                        {
                            GUIdismissed = false;
                            state = GameState.MainGame;
                        }

                        // In trial mode, X inside help tries a purchase directly. If the pad's
                        // profile may purchase, the game returns to MainGame without reopening the
                        // overlay.
                        if ((Guide.IsTrialMode == true) && (IsAcceptablePad(i) == true))
                        {
                            if ((myGamePadStates[0, i].Buttons.X == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.X == ButtonState.Released))
                            {
                                var signedInGamer = Gamer.SignedInGamers[(PlayerIndex)i];
                                if ((signedInGamer != null) && (signedInGamer.Privileges.AllowPurchaseContent))
                                {
                                    if (Guide.IsVisible == false)
                                        Guide.ShowMarketplace(signedInGamer.PlayerIndex);
                                    state = GameState.MainGame;
                                }
                                else
                                {
                                    GUIdismissed = false;
                                    state = GameState.NoPurchasePowerInGame;
                                }
                            }
                        }
                    }

                    break;

                case GameState.NoPurchasePowerInGame:

                    // B abandons the purchase attempt. A asks for a sign-in through the Guide.
                    for (int i = 0; i < 4; i++)
                    {
                        if (IsAcceptablePad(i) == true)
                        {
                            if ((myGamePadStates[0, i].Buttons.B == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.B == ButtonState.Released))
                            {
                                GUIdismissed = false;
                                state = GameState.MainGame;
                            }
                        }

                        if (IsAcceptablePad(i) == true)
                        {
                            if ((myGamePadStates[0, i].Buttons.A == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.A == ButtonState.Released))
                            {
                                if (Guide.IsVisible == false)
                                {
                                    GUIdismissed = false;
                                    // Requests a one-pane sign-in restricted to online profiles.
                                    // It is skipped while another Guide is already showing.
                                    Guide.ShowSignIn(1, true);
                                    intentToBuyGame = true;
                                    // The profile is read at the moment of the press, before the
                                    // sign-in Guide has been used, so it may be null or the
                                    // profile that was already signed in.
                                    gamer = Gamer.SignedInGamers[(PlayerIndex)i];
                                }
                            }
                        }

                        // This block does not depend on i and runs inside the pad loop in the same
                        // frame as the press. With a null or non-purchasing profile it returns to
                        // MainGame at once. With a purchasing profile it stays in this state until
                        // the Guide is closed, then opens the marketplace.
                        if (intentToBuyGame == true)
                        {
                            if ((gamer != null) && (gamer.Privileges.AllowPurchaseContent))
                            {
                                if (Guide.IsVisible == false)
                                {
                                    Guide.ShowMarketplace(gamer.PlayerIndex);
                                    intentToBuyGame = false;
                                    state = GameState.MainGame;
                                }
                            }
                            else
                            {
                                intentToBuyGame = false;
                                state = GameState.MainGame;
                            }
                        }

                    }

                    break;

                case GameState.Upsell:

                    // All three purchase buttons share the same checks, so pressing any of them
                    // behaves identically.
                    for (int i = 0; i < 4; i++)
                    {
                        // A, X or Y on the upsell screen all lead toward a purchase. B backs out
                        // to the main game.
                        if ( ((IsAcceptablePad(i) == true) && ((myGamePadStates[0, i].Buttons.A == ButtonState.Pressed) &&
                            (myGamePadStates[1, i].Buttons.A == ButtonState.Released))) ||
                            ((IsAcceptablePad(i) == true) && ((myGamePadStates[0, i].Buttons.X == ButtonState.Pressed) &&
                               (myGamePadStates[1, i].Buttons.X == ButtonState.Released))) ||
                               ((IsAcceptablePad(i) == true) && ((myGamePadStates[0, i].Buttons.Y == ButtonState.Pressed) &&
                               (myGamePadStates[1, i].Buttons.Y == ButtonState.Released))) )
                               {

                            var signedInGamer = Gamer.SignedInGamers[(PlayerIndex)i];
                            if ((signedInGamer != null) && (signedInGamer.Privileges.AllowPurchaseContent))
                            {
                                if (Guide.IsVisible == false)
                                    Guide.ShowMarketplace(signedInGamer.PlayerIndex);
                                // Returns to MainGame even when a Guide was already showing and
                                // the marketplace was not requested.
                                state = GameState.MainGame;
                            }
                            else
                            {
                                GUIdismissed = false;
                                state = GameState.NoPurchasePowerInGame;
                            }
                        }

                        if (IsAcceptablePad(i) == true)
                        {
                            if ((myGamePadStates[0, i].Buttons.B == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.B == ButtonState.Released))
                            {
                                GUIdismissed = false;
                                state = GameState.MainGame;
                            }
                        }
                    }
                    break;

                case GameState.ExitGame:

                    // A quits the game, B goes back to the room, and in trial mode X offers a
                    // purchase.
                    for (int i = 0; i < 4; i++)
                    {
                        if (IsAcceptablePad(i) == true)
                        {
                            if ((myGamePadStates[0, i].Buttons.A == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.A == ButtonState.Released))
                            {
                                // Exit ends the run loop after this frame rather than immediately,
                                // so the rest of this loop still runs.
                                this.Exit();
                            }
                        }

                        if (IsAcceptablePad(i) == true)
                        {
                            if ((myGamePadStates[0, i].Buttons.B == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.B == ButtonState.Released))
                            {
                                GUIdismissed = false;
                                state = GameState.MainGame;
                            }
                        }

                        if (Guide.IsTrialMode == true && IsAcceptablePad(i) == true)
                        {
                            if ((myGamePadStates[0, i].Buttons.X == ButtonState.Pressed) &&
                                (myGamePadStates[1, i].Buttons.X == ButtonState.Released))
                            {
                                var signedInGamer = Gamer.SignedInGamers[(PlayerIndex)i];
                                if ((signedInGamer != null) && (signedInGamer.Privileges.AllowPurchaseContent))
                                {
                                    // With purchase rights the game stays on the exit dialog
                                    // behind the marketplace. Only a missing profile or missing
                                    // rights changes the state.
                                    if (Guide.IsVisible == false)
                                        Guide.ShowMarketplace(signedInGamer.PlayerIndex);
                                } 
                                else
                                {
                                    GUIdismissed = false;
                                    state = GameState.NoPurchasePowerInGame;
                                }
                            }
                        }
                    }
                    break;
            }

            // The copy must come after the switch. If it ran first, row 0 and row 1 would always
            // match and no press would ever be detected.
            for (int i = 0; i < 4; i++)
                myGamePadStates[1, i] = myGamePadStates[0, i];

            // XACT cues are only advanced when the engine is updated, so this must run every
            // frame.
            audio.Update();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            // Deferred sorting draws in call order, so later draws cover earlier ones.
            // NonPremultiplied blending uses the alpha in each tint directly, which is how the
            // fading overlay objects become transparent.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            if (state == GameState.GetPlayerInput)
            {
                spriteBatch.Draw(startBackground, backgroundRectangle, Color.White);
                spriteBatch.Draw(startButtonObj.texture, startButtonObj.rectangle, new Color(startButtonObj.color, startButtonObj.alpha));
            }

            if (state == GameState.MainGame)
            {
                spriteBatch.Draw(backgroundScreenRoom, backgroundRectangle, Color.White);

                // Shows the current snow frame, channel or off texture, whichever ChangeChannel or
                // BreakGlass last assigned.
                spriteBatch.Draw(televisionFrame.Texture, televisionFrame.Rectangle, televisionFrame.Color);

                // The glass frame is only drawn while it is animating. When it finishes it
                // disappears, and its last texture is kept only in the object.
                if (glassBreakingFrame.IsAnimating == true)
                    spriteBatch.Draw(glassBreakingFrame.Texture, glassBreakingFrame.Rectangle, glassBreakingFrame.Color);


                // The crosshair overlay is drawn after the television and glass so it frames them,
                // and the controls overlay is drawn last so it sits on top of everything.
                if (Guide.IsTrialMode == true)
                {
                    spriteBatch.Draw(backgroundCrosshairTrial, backgroundRectangle, Color.White);
                    spriteBatch.Draw(mainGUITrial, mainGUIObj.rectangle, new Color(mainGUIObj.color, mainGUIObj.alpha));
                }

                else
                {
                    spriteBatch.Draw(backgroundCrosshair, backgroundRectangle, Color.White);
                    spriteBatch.Draw(mainGUIObj.texture, mainGUIObj.rectangle, new Color(mainGUIObj.color, mainGUIObj.alpha));
                }
            }

            if (state == GameState.Help)
            {
                // The Gray tint dims the room behind the dialog. The exit dialog below draws the
                // room with White and is not dimmed.
                spriteBatch.Draw(backgroundScreenRoom, backgroundRectangle, Color.Gray);

                // Centres the box on the screen rectangle. For a 1920 by 1080 rectangle and an 800
                // by 400 help image, the image is drawn at (560, 340).
                int xpos = (int)(backgroundRectangle.Center.X - 0.5f * helpScreen.Width);
                int ypos = (int)(backgroundRectangle.Center.Y - 0.5f * helpScreen.Height);
                Rectangle rect = new Rectangle(xpos, ypos, helpScreen.Width, helpScreen.Height);
                spriteBatch.Draw(helpScreen, rect, Color.White);
            }

            if (state == GameState.NoPurchasePowerInGame)
            {
                spriteBatch.Draw(backgroundScreenRoom, backgroundRectangle, Color.Gray);

                int xpos = (int)(backgroundRectangle.Center.X - 0.5f * noPuchasePowerSigninBox.Width);
                int ypos = (int)(backgroundRectangle.Center.Y - 0.5f * noPuchasePowerSigninBox.Height);
                Rectangle rect = new Rectangle(xpos, ypos, noPuchasePowerSigninBox.Width, noPuchasePowerSigninBox.Height);
                spriteBatch.Draw(noPuchasePowerSigninBox, rect, Color.White);
            }

            if (state == GameState.Upsell)
            {
                spriteBatch.Draw(backgroundScreenRoom, backgroundRectangle, Color.Gray);

                int xpos = (int)(backgroundRectangle.Center.X - 0.5f * upsellScreen.Width);
                int ypos = (int)(backgroundRectangle.Center.Y - 0.5f * upsellScreen.Height);
                Rectangle rect = new Rectangle(xpos, ypos, upsellScreen.Width, upsellScreen.Height);
                spriteBatch.Draw(upsellScreen, rect, Color.White);
            }

            if (state == GameState.ExitGame)
            {
                spriteBatch.Draw(backgroundScreenRoom, backgroundRectangle, Color.White);

                int xpos = (int)(backgroundRectangle.Center.X - 0.5f * exitBox.Width);
                int ypos = (int)(backgroundRectangle.Center.Y - 0.5f * exitBox.Height);

                // The trial exit box is drawn into the same rectangle, which is sized from
                // exitBox.
                Rectangle rect = new Rectangle(xpos, ypos, exitBox.Width, exitBox.Height);
                
                if (Guide.IsTrialMode == true)
                    spriteBatch.Draw(exitBoxTrial, rect, Color.White);
                else
                    spriteBatch.Draw(exitBox, rect, Color.White);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }

        
        /// <summary>
        /// Called once per Update while the television is animating. Each of the ten snow frames is
        /// held for three calls, so snow lasts 30 calls, and the 31st call switches to the next
        /// channel.
        /// </summary>
        private void ChangeChannel(params Texture2D[] snowTextureArray)
        {
            // TextureIndex runs from 0 to the snow array length. Reaching the length is what moves
            // control to the finishing branch.
            if ((televisionFrame.TextureIndex < snowTextureArray.Length) && 
                (televisionFrame.IsAnimating == true))
            {
                televisionFrame.Texture = snowTextureArray[televisionFrame.TextureIndex];
                televisionFrame.Framecounter++;

                // Example: at TextureIndex 4 the counter goes 1, 2, 3. On 3 the index becomes 5
                // and the counter resets, so each snow frame shows for three Updates.
                if (televisionFrame.Framecounter == 3)
                {
                    televisionFrame.TextureIndex++;
                    televisionFrame.Framecounter = 0;
                }
            } 

            else if (televisionFrame.TextureIndex == snowTextureArray.Length)
            {
                // Advances the channel and wraps, so channel 7 is followed by channel 0.
                if(channelIndex < channelTextures.Length - 1)
                     channelIndex++;
                else
                    channelIndex = 0;

                
                // Resetting TextureIndex lets the next A press start the snow from frame 0.
                televisionFrame.TextureIndex = 0;
                televisionFrame.Texture = channelTextures[channelIndex];
                televisionFrame.IsDoneAnimating = true;
                televisionFrame.IsAnimating = false;
            }
        }

        /// <summary>
        /// Advances the shatter by one texture per Update, so its 225 textures take 225 calls, and
        /// the 226th call finishes it.
        /// </summary>
        private void BreakGlass(params Texture2D[] glassTextures)
        {
            if ((glassBreakingFrame.TextureIndex < glassTextures.Length) &&
                (glassBreakingFrame.IsAnimating == true))
            {
                // The television shows the off texture during the whole shatter, and its channel
                // again when the shatter ends.
                televisionFrame.Texture = tvOffTexture;

                glassBreakingFrame.Texture = glassTextures[glassBreakingFrame.TextureIndex];
                glassBreakingFrame.Framecounter++;

                // A threshold of 1 resets the counter on every call, so the index moves on each
                // frame with no holding.
                if (glassBreakingFrame.Framecounter == 1)
                {
                    glassBreakingFrame.TextureIndex++;
                    glassBreakingFrame.Framecounter = 0;
                }
            }

            else if (glassBreakingFrame.TextureIndex == glassTextures.Length)
            {
                glassBreakingFrame.TextureIndex = 0;

                televisionFrame.Texture = channelTextures[channelIndex];
                glassBreakingFrame.IsDoneAnimating = true;
                glassBreakingFrame.IsAnimating = false;
            }
        }

        /// <summary>
        /// Determine whether an input device is valid for this game.
        /// </summary> 
        private bool IsAcceptablePad(int index)
        {
            // Relies on row 0 having been filled at the top of Update. index must be 0 to 3, or
            // the array access throws.
            if (!myGamePadStates[0, index].IsConnected)
                return false;

            // Guitar-type controllers are rejected, so they can neither start the game nor press
            // any button it responds to.
            GamePadCapabilities capabilities = GamePad.GetCapabilities((PlayerIndex)index);

            if (capabilities.GamePadType == GamePadType.Guitar)
                return false;

            if (capabilities.GamePadType == GamePadType.AlternateGuitar)
                return false;

            return true;
        }
    }
}
