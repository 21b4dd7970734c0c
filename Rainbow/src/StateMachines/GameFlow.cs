/*
 * Drives the game's front end as a set of screens: splash, main menu, how-to-play, about,
 * settings, current and completed challenges, reset confirmation, buy-full-game and the level
 * itself. Each screen has Enter, Update, Render and Exit hooks plus X_TO_Y predicates. Update
 * methods read controller input and raise private flags, the predicates return those flags, and
 * MainMenu_Enter and several other Enter hooks clear them again. Most screens first check for a
 * gamer sign-out. Once the trial timer has run out in trial mode, a screen swaps its own update
 * and drawing for the upsell screen. Play is handed to a nested LevelFlow state machine that is
 * built on entering the level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Firewood;
using Rainbow;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace StateMachines
{
    /// <summary>
    /// Holds the menu sprites, buttons, timers and flags that every screen hook below shares.
    /// Initialize must run before any hook, because it creates every sprite, button and timer
    /// field, and the hooks use them without null checks.
    /// </summary>
    public class GameFlow : Firewood.ICloneable
    {
        #region Menu Variables

        #region Flow Controllers
        /// <summary>
        /// Created in Initialize with a duration of 350 and reset each time the main menu is
        /// entered.
        /// </summary>
        private GameTimer stickSelectionDelayTimer;

        /// <summary>
        /// The main-menu entry that the press-A prompt points at. It persists across screens and is
        /// put back to Start on entering a level, when a controller claims the game at the title
        /// prompt, and when the full game has been bought.
        /// </summary>
        private EMainMenuSelections CurrentMainMenuSelection;
        /// <summary>
        /// The settings row currently selected. Settings_Enter resets it to MusicVolume, and
        /// Settings_Update wraps it between MusicVolume and TutorialReminderToggle.
        /// </summary>
        private ESettingsSelections CurrentSettingsSelection;
        /// <summary>
        /// Advanced on every main-menu frame outside the upsell; its duration of 500 is set in
        /// Initialize.
        /// </summary>
        private GameTimer skipTimer;

        #endregion

        #region Main Menu
        TextureQuad mainMenuSprite;
        
        TextureQuad titleSprite;
        TextureQuad titleNameSprite;

        /// <summary>
        /// A prompt sprite shared by screens. The main menu and the two toggle rows of the settings
        /// screen both reposition it, so a screen must set its translation on entry or on a
        /// selection change before drawing it.
        /// </summary>
        TextureQuad pressASprite;
        TextureQuad pressLStickSprite;
        TextureQuad pressStartTitle;

        GameTimer titleNameTimer;

        /// <summary>
        /// Set when Quit is chosen in trial mode. It makes B on the buy-full-game screen exit the
        /// game instead of returning to the main menu.
        /// </summary>
        private bool isTryingToQuitDuringTrial = false;
        #endregion
        
        #region Screen Sprites

        TextureQuad aboutSprite;
        TextureQuad settingsSprite;
        /// <summary>
        /// The seven how-to-play pages, indexed by instructionScreenIndex.
        /// </summary>
        List<TextureQuad> instructionsSprites;
        
        TextureQuad challengeBubbleSprite;
        TextureQuad challengeCurrentSprite;
        TextureQuad challengeCompletedSprite;
        TextureQuad challengeResetConfirmSprite;

        TextureQuad BuyFullGameScreen;

        #endregion
        #region UIButtons
        UIButton aboutButton;
        UIButton settingsButton;
        UIButton instructionsButton;
        UIButton startButton;
        UIButton backButton;
        UIButton quitButton;
        UIButton buyFullGameButton;
        UIButton challengesButton;
        UIButton challengesSeeCurrentButton;
        UIButton challengesSeeCompletedButton;
        UIButton challengesGetNewButton;
        UIButton challengesResetButton;

        UIButton instructionsNextButton;
        UIButton instructionsLastButton;
        UIButton instructionsPlayTutorialButton;

        UIButton SettingsMusicButton;
        UIButton SettingsSFXButton;
        UIButton SettingsTurnOffMonologue;
        UIButton SettingsTurnOffTutorialHelp;

        UIButton BuyFullGameNoThanks;
        UIButton BuyFullGameConfirm;
        
        #endregion

        #region Flow Control

        /// <summary>
        /// Requests raised by the Update methods and read by the _TO_ predicates. MainMenu_Enter
        /// clears all of them except goToChallengePostReset, so a menu that has just been entered
        /// does not leave again before a new press.
        /// </summary>
        bool goToLevel = false;
        bool goToInstructions = false;
        bool goToAbout = false;
        bool goToSettings = false;
        bool goToChallenges = false;
        bool goToBuyFullGame = false;
        bool goToChallengePostReset = false;
        /// <summary>
        /// Page shown on the completed-challenges screen. It starts at 0 on entry, moves forward
        /// only while the challenge manager reports the page is not the last one, and moves back
        /// only while it is above 0.
        /// </summary>
        int challengesCompletedPageNumber;
        /// <summary>
        /// Set by the back path of every sub-screen and by sign-out handling. Only MainMenu_Enter
        /// and MainMenu_Exit clear it.
        /// </summary>
        bool goToMainMenu = false;
        /// <summary>
        /// Current how-to-play page, kept between 0 and the page count minus one by wraparound. It
        /// is set back to 0 when the screen is left with B or through the tutorial, so the next
        /// visit opens on the first page.
        /// </summary>
        int instructionScreenIndex = 0;

        /// <summary>
        /// Completed and current challenge screens set these to request a switch. Their Enter hooks
        /// clear them, and the matching predicates read them.
        /// </summary>
        public bool switchToCompletedChallenges;
        public bool switchToCurrentChallenges;
        public bool showResetChallenges;
        #endregion
        #endregion

        #region Level Variables

        /// <summary>
        /// Nested state machine for play, built new by each Level_Enter.
        /// </summary>
        StateMachine levelFlow;
        /// <summary>
        /// The state object of levelFlow, cast to LevelFlow. Level_Exit and the Level_TO_
        /// predicates need it to be non-null.
        /// </summary>
        LevelFlow levelState;

        #endregion

        #region Global Flow

        /// <summary>
        /// Returns a new instance with no fields set instead of a copy. Nothing is carried over, so
        /// the new instance needs Initialize before any hook runs on it.
        /// </summary>
        public object Clone()
        {
            return new GameFlow();
        }

        /// <summary>
        /// Builds every sprite, timer and button from named texture regions and button definitions.
        /// Only the translations and scales set here are fixed. Button positions come from whatever
        /// the factory builds, and the prompt-placement methods read them later.
        /// </summary>
        public void Initialize()
        {
            stickSelectionDelayTimer = new GameTimer();
            stickSelectionDelayTimer.Duration = 350;

            skipTimer = new GameTimer();
            skipTimer.Duration = 500;

            mainMenuSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("TitleScreenshot"));
            // The background screenshot is drawn at double scale from the screen-space origin.
            mainMenuSprite.Scale = new Vector2(2, 2);
            mainMenuSprite.Translation = new Vector3(0, 0, 0);
            mainMenuSprite.IsScreenSpace = true;

            BuyFullGameScreen = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenUpsell"));
            BuyFullGameScreen.Translation = new Vector3(165, 120, 0);
            BuyFullGameScreen.IsScreenSpace = true;

            BuyFullGameConfirm = UIButton.factory.Create("UpsellGetFullGame");
            BuyFullGameNoThanks = UIButton.factory.Create("UpsellNoThanks");

            pressASprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ButtonA"));
            pressASprite.Translation = new Vector3(90, 65, 0);
            pressASprite.FixedScaleDelta = .75f;
            pressASprite.IsScreenSpace = true;

            pressLStickSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ButtonLStick"));
            pressLStickSprite.Translation = new Vector3(90, 65, 0);
            pressLStickSprite.FixedScaleDelta = .75f;
            pressLStickSprite.IsScreenSpace = true;

            titleSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("Title"));

            titleNameSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("TitleBubble"));
            titleNameSprite.FixedScaleDelta = .75f;

            pressStartTitle = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ButtonPressStart"));
            pressStartTitle.FixedScaleDelta = 1;

            titleNameTimer = new GameTimer();
            titleNameTimer.Duration = 3000;

            aboutSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenAboutPaid"));

            challengeCompletedSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenCompleted"));
            challengeCurrentSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenCurrent"));
            challengeBubbleSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenBubble"));

            challengeResetConfirmSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeResetMessage"));

            settingsSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenSettings"));

            // Page names run from ScreenHowTo1 to ScreenHowTo7, because i goes from 0 to 6 and the
            // name uses i + 1. Every page gets the same translation.
            instructionsSprites = new List<TextureQuad>(7);
            for (int i = 0; i < 7; i++)
            {
                TextureQuad tempSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenHowTo" + (i + 1).ToString()));
                tempSprite.Translation = new Vector3(150, -25, 0);
                instructionsSprites.Add(tempSprite);
            }

            startButton = UIButton.factory.Create("PressToStartButton");
            instructionsButton = UIButton.factory.Create("HowToPlayButton");
            settingsButton = UIButton.factory.Create("SettingsButton");
            aboutButton = UIButton.factory.Create("AboutButton");
            backButton = UIButton.factory.Create("BackButton");
            quitButton = UIButton.factory.Create("MainMenuQuit");
            buyFullGameButton = UIButton.factory.Create("UpsellMainMenu");
            instructionsNextButton = UIButton.factory.Create("HowToPlayPageNext");
            instructionsLastButton = UIButton.factory.Create("HowToPlayPageLast");
            instructionsPlayTutorialButton = UIButton.factory.Create("PlayWithTutorial");

            SettingsMusicButton = UIButton.factory.Create("SettingsMusicDown");
            SettingsSFXButton = UIButton.factory.Create("SettingsSFXDown");
            SettingsTurnOffMonologue = UIButton.factory.Create("TurnOffMonologue");
            SettingsTurnOffTutorialHelp = UIButton.factory.Create("TurnOffTutorialHelp");
            
            challengesButton = UIButton.factory.Create("MainMenuChallenges");
            challengesGetNewButton = UIButton.factory.Create("ChallengesGetNew");
            challengesResetButton = UIButton.factory.Create("ChallengesReset");
            challengesSeeCompletedButton = UIButton.factory.Create("ChallengesSeeCompleted");
            challengesSeeCurrentButton = UIButton.factory.Create("ChallengesSeeCurrent");
        }

        /// <summary>
        /// Loads saved settings if any were ever saved, then sets up challenges and the monologue
        /// block index. The save stores features as enabled, while Core keeps them as turned off or
        /// silenced, so each flag is negated on the way in. Settings_Exit and the tutorial path in
        /// Instructions_Update apply the reverse negation when they call AddSettings.
        /// </summary>
        public void InitializePostLoad()
        {
            if (Core.userData.savegameData.settingsSaved)
            {
                SoundManager.musicSettingsVolume = Core.userData.savegameData.musicVol;
                SoundManager.soundSettingsVolume = Core.userData.savegameData.sfxVol;

                Core.isTutorialTurnedOff = !Core.userData.savegameData.enabledTutorial;
                Core.isMonologueSilenced = !Core.userData.savegameData.enabledMonologue;
                if (Core.isMonologueSilenced)
                {
                    // Besides the Core flag, the monologue object itself is told that it starts
                    // silenced.
                    Core.monologue.SetAlreadySilenced();
                }
                Core.isScriptedTutorialTurnedOff = !Core.userData.savegameData.enabledScriptedTutorial;
                Core.isOilTutorialTurnedOff = !Core.userData.savegameData.enabledOilTutorial;
                Core.MonologueBlockIndex = Core.userData.savegameData.monologueBlockIndex;

                // The volume setters also push the loaded levels into the global sound and music
                // volumes, not only into the stored settings values.
                this.SetSoundSettingsVolume(SoundManager.soundSettingsVolume);
                this.SetMusicSettingsVolume(SoundManager.musicSettingsVolume);

            }

            // Runs whether or not settings were found, so a save with no stored settings still
            // gets its challenge data and monologue block set up.
            Core.challengeManager.Initialize();

            Core.monologue.SetNormalBlockIndex();
       
        }


        /// <summary>
        /// Handles a pending sign-out once. It clears the Core flag so the next frame does not
        /// repeat the work, puts the menu back to waiting for a controller at the title prompt, and
        /// sets goToMainMenu so the current screen's predicate returns to the main menu. On the
        /// main menu itself, MainMenu_Exit clears that request.
        /// </summary>
        public void CheckForSignOutAndDoStuff()
        {
            if (Core.isGamerSignOutOccurring)
            {
                Core.isGamerSignOutOccurring = false;
                Core.isWaitingForInput = true;

                if(!goToMainMenu)
                    goToMainMenu = true;
            }
        }

        #endregion
        #region Opening Sequence

        /// <summary>
        /// The first splash hooks do nothing.
        /// </summary>
        public void KindlingSplash_Enter()
        {
        }

        public void KindlingSplash_Update(GameTime time)
        {
        }

        public void KindlingSplash_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
        }

        public void KindlingSplash_Exit()
        {
        }

        /// <summary>
        /// Always true, so the first splash is left at its first check.
        /// </summary>
        public bool KindlingSplash_TO_RainbowSplash()
        {
            return true;
        }

        public void RainbowSplash_Update(GameTime time)
        {
        }

        public void RainbowSplash_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
        }

        #endregion

        #region Level

        /// <summary>
        /// Prepares a new run: it resets the menu selection, builds the level machine, restarts
        /// challenge progress, swaps the music and sends the main-menu buttons out.
        /// </summary>
        public void Level_Enter()
        {
            // The selection is set to Start here so the main menu reopens on Start after the
            // level.
            this.CurrentMainMenuSelection = EMainMenuSelections.Start;

            // A new LevelFlow machine is created on every entry, so a retry or a new start carries
            // no state from the previous run.
            levelFlow = StateMachine.factory.Create("LevelFlow");
            levelState = levelFlow.StateObject as LevelFlow;
            Core.isDeactivated = false;

            // Challenge progress for this run starts empty, and its fill-bar timer restarts.
            Core.challengeManager.FillBarTimer.Reset();
            Core.challengeManager.ClearCurrentProgress();

            // Stops the menu loop and starts the level loop at full loop volume. MainMenu_Enter
            // does the reverse swap.
            SoundManager.StopMusic("Audio\\BasicLoop");
            SoundManager.PlayMusic("Audio\\MusicLoopLong");
            SoundManager.SetMusicLoopVolume("Audio\\MusicLoopLong", 1.0f);
            SoundManager.SilenceAllSoundInstances();

            TransitionOutMainMenuButtons();
        }

        /// <summary>
        /// Checks for sign-out, but this state leaves only through Level_TO_MainMenu and
        /// Level_TO_Retry. Those read the nested level state, not goToMainMenu.
        /// </summary>
        public void Level_Update(GameTime time)
        {
            CheckForSignOutAndDoStuff();

            // When the trial timer is done in trial mode, the level stops updating and the upsell
            // runs in its place. Level_Render makes the same test, so the drawing always matches
            // the update.
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                UpdateUpsell(time);
            }
            else
            {
                levelFlow.Update(time);
            }
        }

        public void Level_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                DrawUpsell(device, effect);
            }
            else
            {
                levelFlow.Render(time, device, effect);
            }
        }

        /// <summary>
        /// Shuts down the nested level state and freezes monologue talking when play ends, whether
        /// the level goes to the menu or to a retry.
        /// </summary>
        public void Level_Exit()
        {
            levelState.Shutdown();
            Core.monologue.FreezeTalking();
        }

        public bool Level_TO_MainMenu()
        {
            // The exit decision comes from the nested level state, so the level screens set it.
            return levelState.IsMainMenu;
        }

        public bool Level_TO_Retry()
        {
            // True when the nested level state asks to play again. The flag is read from
            // levelState, which the next Level_Enter replaces.
            return levelState.IsRetry;
        }

        #endregion

        #region Main Menu

        /// <summary>
        /// Starts the menu music and clears the pending requests. It also sends out every
        /// sub-screen button, resets the stick delay timer and places the press-A prompt on the
        /// remembered selection.
        /// </summary>
        public void MainMenu_Enter()
        {
            SoundManager.StopMusic("Audio\\MusicLoopLong");
            SoundManager.PlayMusic("Audio\\BasicLoop");
            SoundManager.SetMusicLoopVolume("Audio\\BasicLoop", 1.0f);
            SoundManager.SilenceAllSoundInstances();

            // Clearing these flags stops predicates such as MainMenu_TO_Level from firing again as
            // soon as the menu is re-entered.
            goToLevel = false;
            goToInstructions = false;
            goToAbout = false;
            goToSettings = false;
            goToChallenges = false;
            goToMainMenu = false;
            goToBuyFullGame = false;

            // RenderMenuButtons draws every button on every menu screen, so the buttons of other
            // screens are transitioned out here, leaving the main-menu buttons to transition in.
            this.backButton.UpdateTransitionOut();
            this.instructionsNextButton.UpdateTransitionOut();
            this.instructionsLastButton.UpdateTransitionOut();
            this.instructionsPlayTutorialButton.UpdateTransitionOut();
            this.SettingsMusicButton.UpdateTransitionOut();
            this.SettingsSFXButton.UpdateTransitionOut();
            this.SettingsTurnOffMonologue.UpdateTransitionOut();
            this.SettingsTurnOffTutorialHelp.UpdateTransitionOut();
            this.challengesSeeCurrentButton.UpdateTransitionOut();
            this.challengesSeeCompletedButton.UpdateTransitionOut();
            this.challengesResetButton.UpdateTransitionOut();
            this.challengesGetNewButton.UpdateTransitionOut();
            this.challengesButton.UpdateTransitionOut();

            stickSelectionDelayTimer.Reset();
            setPressASpriteToMainMenuSelectionPos();
        }

        /// <summary>
        /// Places the press-A prompt beside the selected button. It copies the button's position,
        /// then moves the prompt 123 left and 28 up. For a button at (400, 300) the prompt lands at
        /// (277, 272).
        /// </summary>
        public void setPressASpriteToMainMenuSelectionPos()
        {
            switch (CurrentMainMenuSelection)
            {
                case EMainMenuSelections.Start:
                    pressASprite.Translation = startButton.Position;
                    break;
                case EMainMenuSelections.Challenges:
                    pressASprite.Translation = challengesButton.Position;
                    break;
                case EMainMenuSelections.HowToPlay:
                    pressASprite.Translation = instructionsButton.Position;
                    break;
                case EMainMenuSelections.Settings:
                    pressASprite.Translation = settingsButton.Position;
                    break;
                case EMainMenuSelections.About:
                    pressASprite.Translation = aboutButton.Position;
                    break;
                case EMainMenuSelections.Quit:
                    pressASprite.Translation = quitButton.Position;
                    break;
                case EMainMenuSelections.BuyFullVersion:
                    pressASprite.Translation = buyFullGameButton.Position;
                    break;
            }

            pressASprite.Translation = new Vector3(pressASprite.Translation.X - 123, pressASprite.Translation.Y - 28, 0);

        }

        /// <summary>
        /// Drives the main menu. It shows the upsell once the trial has run out; otherwise it loads
        /// settings when storage arrives, then either waits for a controller to claim the game or
        /// handles menu navigation.
        /// </summary>
        public void MainMenu_Update(GameTime time)
        {
            CheckForSignOutAndDoStuff();

            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                UpdateUpsell(time);
            }
            else
            {
                skipTimer.Update(time);

                #region Trial Mode Shtuff

                // Once a requested storage device has arrived, the saved settings and challenge
                // data are loaded.
                if (Core.JustGotStorageDevice && !Core.GetStorageDeviceRequested)
                    InitializePostLoad();

                #endregion

                #region Anything

                // Until a controller claims the game, only the else branch below runs. The menu
                // buttons do not transition in and no selection input is read.
                if (!Core.isWaitingForInput)
                {
                    #region Update Screen

                    // The buy button transitions in only in trial mode, which matches
                    // RenderMenuButtons drawing it only in trial mode.
                    if (Guide.IsTrialMode)
                    {
                        this.buyFullGameButton.UpdateTransitionIn(time);
                    }
                        this.startButton.UpdateTransitionIn(time);
                        this.challengesButton.UpdateTransitionIn(time);
                        this.instructionsButton.UpdateTransitionIn(time);
                        this.settingsButton.UpdateTransitionIn(time);
                        this.aboutButton.UpdateTransitionIn(time);
                        this.quitButton.UpdateTransitionIn(time);

                    #endregion

                    // Navigation waits for the quit button's transition-in to finish.
                    // MainMenu_Render hides the prompt on the same condition, so the prompt
                    // appears only once input works.
                    if (quitButton.transitionTimer.IsDone)
                    {
                        // Down steps to the next entry and wraps to Start after the last one:
                        // BuyFullVersion in trial mode, Quit otherwise. Up mirrors this and wraps
                        // from Start to that last entry.
                        if (InputManager.IsDownOnLeftStickJustPressed())
                        {
                            #region Moving Down
                            if (Guide.IsTrialMode)
                            {
                                if (this.CurrentMainMenuSelection < EMainMenuSelections.BuyFullVersion)
                                    this.CurrentMainMenuSelection++;
                                else
                                    this.CurrentMainMenuSelection = EMainMenuSelections.Start;
                            }
                            else
                            {
                                if (this.CurrentMainMenuSelection < EMainMenuSelections.Quit)
                                    this.CurrentMainMenuSelection++;
                                else
                                    this.CurrentMainMenuSelection = EMainMenuSelections.Start;
                            }
                            setPressASpriteToMainMenuSelectionPos();
                            SoundManager.PlayMenuTickSound(false);
                            #endregion
                        }
                        else if (InputManager.IsUpOnLeftStickJustPressed())
                        {
                            #region Moving Up

                            if (Guide.IsTrialMode)
                            {
                                if (this.CurrentMainMenuSelection > EMainMenuSelections.Start)
                                    this.CurrentMainMenuSelection--;
                                else
                                    this.CurrentMainMenuSelection = EMainMenuSelections.BuyFullVersion;
                            }
                            else
                            {
                                if (this.CurrentMainMenuSelection > EMainMenuSelections.Start)
                                    this.CurrentMainMenuSelection--;
                                else
                                    this.CurrentMainMenuSelection = EMainMenuSelections.Quit;
                            }

                            setPressASpriteToMainMenuSelectionPos();
                            SoundManager.PlayMenuTickSound(false);

                            #endregion
                        }

                        // A acts on the current entry. Every case only raises a flag, except Quit
                        // outside trial mode, which calls Core.QuitGame at once. If a stick move
                        // and A arrive in the same frame, A acts on the newly selected entry.
                        if (InputManager.IsAButtonJustPressed())
                        {
                            SoundManager.PlayMenuSelect(false);
                            switch (this.CurrentMainMenuSelection)
                            {
                                case EMainMenuSelections.Start:
                                    this.goToLevel = true;
                                    break;
                                case EMainMenuSelections.Challenges:
                                    this.goToChallenges = true;
                                    break;
                                case EMainMenuSelections.HowToPlay:
                                    this.goToInstructions = true;
                                    break;
                                case EMainMenuSelections.Settings:
                                    this.goToSettings = true;
                                    break;
                                case EMainMenuSelections.About:
                                    this.goToAbout = true;
                                    break;
                                case EMainMenuSelections.Quit:
                                    // In trial mode, Quit opens the buy screen instead and marks
                                    // the attempt, so B on that screen exits the game.
                                    if (Guide.IsTrialMode)
                                    {
                                        isTryingToQuitDuringTrial = true;
                                        this.goToBuyFullGame = true;
                                    }
                                    else
                                        Core.QuitGame();
                                    break;
                                case EMainMenuSelections.BuyFullVersion:
                                    this.goToBuyFullGame = true;
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // While waiting at the title prompt, a controller that claims control resets
                    // the selection to Start, moves the prompt there and requests a storage
                    // device. The storage check above then loads settings once the device arrives.
                    if (InputManager.GetControllingPlayerIndex() == true)
                    {
                        this.CurrentMainMenuSelection = EMainMenuSelections.Start;
                        setPressASpriteToMainMenuSelectionPos();
                        Core.RequestStorageDevice();
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Draws the title screenshot every time. The title bubble and press-start art are added
        /// only while waiting for a controller. Their destination rectangles sit at fixed positions
        /// and take each sprite's Scale as their pixel width and height.
        /// </summary>
        public void RenderMenuBackground(GraphicsDevice device, BasicEffect effect)
        {
            this.mainMenuSprite.Render(device, effect);
            if (Core.isWaitingForInput)
            {
                Core.spriteBatch.Draw(titleNameSprite.Texture, new Rectangle(205, 130, (int)titleNameSprite.Scale.X, (int)titleNameSprite.Scale.Y), 
                    titleNameSprite.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .1f);
                Core.spriteBatch.Draw(pressStartTitle.Texture, new Rectangle(370, 490, (int)pressStartTitle.Scale.X, (int)pressStartTitle.Scale.Y),
                    pressStartTitle.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .1f);
            }
        }

        /// <summary>
        /// Draws every button of every menu screen, but only after a controller has claimed the
        /// game. Screens differ only in which buttons their hooks transition in or out. The buy
        /// button is drawn only in trial mode.
        /// </summary>
        public void RenderMenuButtons()
        {
            if (!Core.isWaitingForInput)
            {
                this.startButton.Draw();
                this.settingsButton.Draw();
                this.aboutButton.Draw();
                this.instructionsButton.Draw();
                this.backButton.Draw();
                this.SettingsMusicButton.Draw();
                this.SettingsSFXButton.Draw();
                this.SettingsTurnOffMonologue.Draw();
                this.SettingsTurnOffTutorialHelp.Draw();
                this.instructionsNextButton.Draw();
                this.instructionsLastButton.Draw();
                this.instructionsPlayTutorialButton.Draw();
                this.quitButton.Draw();
                if (Guide.IsTrialMode)
                {
                    this.buyFullGameButton.Draw();
                }
                this.challengesButton.Draw();
                this.challengesGetNewButton.Draw();
                this.challengesResetButton.Draw();
                this.challengesSeeCompletedButton.Draw();
                this.challengesSeeCurrentButton.Draw();
            }

        }

        /// <summary>
        /// Transitions out the main-menu buttons when the menu is left for a level or a sub-screen.
        /// The buy button is included only in trial mode, the same condition under which it
        /// transitions in.
        /// </summary>
        public void TransitionOutMainMenuButtons()
        {
            this.settingsButton.UpdateTransitionOut();
            this.aboutButton.UpdateTransitionOut();
            this.instructionsButton.UpdateTransitionOut();
            this.startButton.UpdateTransitionOut();
            this.challengesButton.UpdateTransitionOut();
            this.quitButton.UpdateTransitionOut();
            if (Guide.IsTrialMode)
            {
                this.buyFullGameButton.UpdateTransitionOut();
            }
        }

        /// <summary>
        /// Draws the upsell once the trial has run out. Otherwise it draws the background, all
        /// buttons and, once navigation is live, the press-A prompt.
        /// </summary>
        public void MainMenu_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                this.DrawUpsell(device, effect);
            }
            else
            {
                RenderMenuBackground(device, effect);
                RenderMenuButtons();

                if (Core.isWaitingForInput == false && quitButton.transitionTimer.IsDone)
                {
                    // The width is Region.Width * (Scale.X / Region.Width), which equals Scale.X.
                    // A 64-pixel region with Scale.X of 48 draws 48 wide. Region must have a
                    // value, since .Value is read.
                    Core.spriteBatch.Draw(pressASprite.Texture, new Rectangle((int)pressASprite.Translation.X, (int)pressASprite.Translation.Y,
                        (int)(pressASprite.Region.Value.Width * (pressASprite.Scale.X / pressASprite.Region.Value.Width)), (int)(pressASprite.Region.Value.Height * (pressASprite.Scale.Y / pressASprite.Region.Value.Height))),
                        pressASprite.Region, Color.White);
                }
            }
        }

        public void MainMenu_Exit()
        {
            // A sign-out on the main menu sets this, and it must not send the next screen back.
            goToMainMenu = false;
            this.TransitionOutMainMenuButtons();
        }

        public bool MainMenu_TO_Level()
        {
            return goToLevel;
        }

        public bool MainMenu_TO_Settings()
        {
            return goToSettings;

        }

        public bool MainMenu_TO_About()
        {
            return goToAbout;
        }

        public bool MainMenu_TO_Instructions()
        {
            return goToInstructions;
        }

        /// <summary>
        /// Choosing Challenges enters the completed-challenges screen first.
        /// ChallengesCompleted_TO_Challenges moves on to the current list at once when no completed
        /// challenges are saved.
        /// </summary>
        public bool MainMenu_TO_ChallengesCompleted()
        {
            return goToChallenges;
        }

        public bool MainMenu_TO_BuyFullGame()
        {
            return goToBuyFullGame;
        }

        #region Instructions

        /// <summary>
        /// Pages through the how-to-play screens with the stick, goes back with B, and starts the
        /// tutorial with Y. The upsell replaces all of this once the trial has run out.
        /// </summary>
        public void Instructions_Update(GameTime time)
        {
            CheckForSignOutAndDoStuff();

            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                UpdateUpsell(time);
            }
            else
            {
                // B is ignored until the back button has finished transitioning in.
                this.backButton.UpdateTransitionIn(time);
                if (this.backButton.transitionTimer.IsDone)
                {
                    if (InputManager.IsBButtonJustPressed())
                    {
                        instructionScreenIndex = 0;
                        this.goToMainMenu = true;
                        SoundManager.PlayMenuBack(false);
                    }
                }

                this.instructionsNextButton.UpdateTransitionIn(time);
                if (this.instructionsNextButton.transitionTimer.IsDone)
                {
                    // Right moves to the next page and wraps. With seven pages, page index 6
                    // becomes 7, which reaches the count, so it returns to 0.
                    if (InputManager.IsRightOnLeftStickJustPressed())
                    {
                        instructionScreenIndex++;
                        if (instructionScreenIndex >= this.instructionsSprites.Count)
                        {
                            instructionScreenIndex = 0;
                        }
                        SoundManager.PlayMenuTickSound(false);
                    }
                }
                this.instructionsLastButton.UpdateTransitionIn(time);
                if (this.instructionsLastButton.transitionTimer.IsDone)
                {
                    if (InputManager.IsLeftOnLeftStickJustPressed())
                    {
                        // Left moves to the previous page and wraps. Index 0 becomes -1 and is set
                        // to the count minus one, 6.
                        instructionScreenIndex--;
                        if (instructionScreenIndex < 0)
                        {
                            instructionScreenIndex = this.instructionsSprites.Count - 1;
                        }
                        SoundManager.PlayMenuTickSound(false);
                    }
                }
                // The play-tutorial button is only transitioned in here. Y is read without waiting
                // for it, but Instructions_TO_Level holds the switch until that transition is
                // done.
                this.instructionsPlayTutorialButton.UpdateTransitionIn(time);

                if (InputManager.IsYButtonJustPressed())
                {
                    SoundManager.PlayMenuSelect(false);
                    // Turns both scripted tutorials back on in Core and in the save data. It then
                    // writes every setting, in the same argument order as Settings_Exit, so the
                    // choice is kept.
                    Core.isScriptedTutorialTurnedOff = false;
                    Core.isOilTutorialTurnedOff = false;
                    Core.userData.savegameData.enabledScriptedTutorial = true;
                    Core.userData.savegameData.enabledOilTutorial = true;
                    Core.userData.AddSettings(SoundManager.musicSettingsVolume, SoundManager.soundSettingsVolume, !Core.isTutorialTurnedOff, !Core.isMonologueSilenced, !Core.isScriptedTutorialTurnedOff, !Core.isOilTutorialTurnedOff, Core.MonologueBlockIndex);
                    Core.userData.Save(Core.device);
                    
                    instructionScreenIndex = 0;
                    this.goToLevel = true;
                }
            }
        }

        public void Instructions_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            #region Trial upsell screen
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                this.DrawUpsell(device, effect);
            }
            #endregion
            else
            {
                RenderMenuBackground(device, effect);

                // The current page is drawn at (145, 120), sized by its Scale, between the
                // background and the buttons.
                Core.spriteBatch.Draw(instructionsSprites[instructionScreenIndex].Texture, new Rectangle(145, 120, (int)instructionsSprites[instructionScreenIndex].Scale.X, (int)instructionsSprites[instructionScreenIndex].Scale.Y), instructionsSprites[instructionScreenIndex].Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .1f);
                RenderMenuButtons();
            }
        }

        public bool Instructions_TO_MainMenu()
        {
            return goToMainMenu;
        }

        /// <summary>
        /// Needs both the Y request and the finished transition of the play-tutorial button.
        /// </summary>
        public bool Instructions_TO_Level()
        {
            return instructionsPlayTutorialButton.transitionTimer.IsDone && goToLevel;
        }

        #endregion

        #region About

        /// <summary>
        /// Waits for B, once the back button has finished transitioning in, to return to the main
        /// menu. The upsell replaces this after the trial has run out.
        /// </summary>
        public void About_Update(GameTime time)
        {
            CheckForSignOutAndDoStuff();

            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                UpdateUpsell(time);
            }
            else
            {
                this.backButton.UpdateTransitionIn(time);
                if (this.backButton.transitionTimer.IsDone)
                {
                    if (InputManager.IsBButtonJustPressed())
                    {
                        SoundManager.PlayMenuBack(false);
                        this.goToMainMenu = true;
                    }
                }
            }
        }

        public void About_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            #region Trial upsell
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                DrawUpsell(device, effect);
            }
            #endregion
            else
            {
                RenderMenuBackground(device, effect);
                Core.spriteBatch.Draw(aboutSprite.Texture, new Rectangle(145, 120, (int)aboutSprite.Scale.X, (int)aboutSprite.Scale.Y), aboutSprite.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .1f);
                RenderMenuButtons();
            }
        }

        public bool About_TO_MainMenu()
        {
            return goToMainMenu;
        }

        #endregion
        #region Settings

        /// <summary>
        /// Every visit to the settings screen starts on the music row, with the left-stick prompt
        /// placed there.
        /// </summary>
        public void Settings_Enter()
        {
            this.CurrentSettingsSelection = ESettingsSelections.MusicVolume;
            setSettingsMenuSpritePos();
        }

        /// <summary>
        /// The volume rows point the left-stick prompt at their button, and the toggle rows point
        /// the press-A prompt at theirs. Afterwards both sprites are shifted 123 left, the A prompt
        /// 28 up and the stick prompt 20 up.
        /// </summary>
        public void setSettingsMenuSpritePos()
        {
            switch (this.CurrentSettingsSelection)
            {
                case ESettingsSelections.MusicVolume:
                    this.pressLStickSprite.Translation = this.SettingsMusicButton.Position;
                    break;
                case ESettingsSelections.SFXVolume:
                    this.pressLStickSprite.Translation = this.SettingsSFXButton.Position;
                    break;
                case ESettingsSelections.RantToggle:
                    this.pressASprite.Translation = this.SettingsTurnOffMonologue.Position;
                    break;
                case ESettingsSelections.TutorialReminderToggle:
                    this.pressASprite.Translation = this.SettingsTurnOffTutorialHelp.Position;
                    break;
            }

            pressASprite.Translation = new Vector3(pressASprite.Translation.X - 123, pressASprite.Translation.Y - 28, 0);
            pressLStickSprite.Translation = new Vector3(pressLStickSprite.Translation.X - 123, pressLStickSprite.Translation.Y - 20, 0);
        }

        /// <summary>
        /// Handles row selection, the two toggles and the volume steps, then going back with B. The
        /// upsell replaces this after the trial has run out.
        /// </summary>
        public void Settings_Update(GameTime time)
        {
            CheckForSignOutAndDoStuff();

            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                UpdateUpsell(time);
            }
            else
            {
                #region UpdateScreen

                this.SettingsMusicButton.UpdateTransitionIn(time);
                this.SettingsSFXButton.UpdateTransitionIn(time);
                this.SettingsTurnOffTutorialHelp.UpdateTransitionIn(time);
                this.SettingsTurnOffMonologue.UpdateTransitionIn(time);

                #endregion

                #region Selection Controls
                // All settings input waits for the tutorial-help button's transition.
                // Settings_Render shows the prompt on the same condition.
                if (SettingsTurnOffTutorialHelp.transitionTimer.IsDone)
                {
                    if (InputManager.IsDownOnLeftStickJustPressed())
                    {
                        #region Moving Down

                        if (this.CurrentSettingsSelection < ESettingsSelections.TutorialReminderToggle)
                            this.CurrentSettingsSelection++;
                        else
                            this.CurrentSettingsSelection = ESettingsSelections.MusicVolume;

                        setSettingsMenuSpritePos();
                        SoundManager.PlayMenuTickSound(false);

                        #endregion
                    }
                    else if (InputManager.IsUpOnLeftStickJustPressed())
                    {
                        #region Moving Up

                        if (this.CurrentSettingsSelection > ESettingsSelections.MusicVolume)
                            this.CurrentSettingsSelection--;
                        else
                            this.CurrentSettingsSelection = ESettingsSelections.TutorialReminderToggle;
                        setSettingsMenuSpritePos();
                        SoundManager.PlayMenuTickSound(false);

                        #endregion
                    }

                    // A acts only on the two toggle rows. It flips the Core flags in memory, and
                    // Settings_Exit saves the change.
                    if (InputManager.IsAButtonJustPressed())
                    {
                        switch (this.CurrentSettingsSelection)
                        {
                            case ESettingsSelections.RantToggle:
                                Core.isMonologueSilenced = !Core.isMonologueSilenced;
                                SoundManager.PlayMenuSelect(false);
                                break;
                            case ESettingsSelections.TutorialReminderToggle:
                                Core.isTutorialTurnedOff = !Core.isTutorialTurnedOff;
                                SoundManager.PlayMenuSelect(false);
                                break;
                        }
                    }

                    // Left lowers the selected volume by 0.1, starting from SoundManager's current
                    // volume. Anything at or below 0.05 snaps to 0, so 0.15 becomes 0.05 and then
                    // 0. A value that repeated float steps leave slightly above zero also becomes
                    // exactly 0.
                    if (InputManager.IsLeftOnLeftStickJustPressed())
                    {
                        switch (this.CurrentSettingsSelection)
                        {
                            case ESettingsSelections.MusicVolume:
                                float tempMusicVolume = SoundManager.musicVolume;
                                tempMusicVolume -= .1f;
                                if (tempMusicVolume <= .05f)
                                {
                                    tempMusicVolume = 0f;
                                }
                                this.SetMusicSettingsVolume(tempMusicVolume);
                                break;
                            case ESettingsSelections.SFXVolume:
                                float tempSoundVolume = SoundManager.soundVolume;
                                tempSoundVolume -= .1f;
                                if (tempSoundVolume <= .05f)
                                {
                                    tempSoundVolume = 0f;
                                }
                                this.SetSoundSettingsVolume(tempSoundVolume);
                                break;
                        }
                    }

                    // Right raises the selected volume by 0.1, capped at 1.0. For example, 0.95
                    // becomes 1.05 and is clamped to 1.0.
                    if (InputManager.IsRightOnLeftStickJustPressed())
                    {
                        switch (this.CurrentSettingsSelection)
                        {
                            case ESettingsSelections.MusicVolume:
                                float tempMusicVolume = SoundManager.musicVolume;
                                tempMusicVolume += .1f;
                                if (tempMusicVolume > 1.0f)
                                {
                                    tempMusicVolume = 1.0f;
                                }
                                this.SetMusicSettingsVolume(tempMusicVolume);
                                break;
                            case ESettingsSelections.SFXVolume:
                                float tempSoundVolume = SoundManager.soundVolume;
                                tempSoundVolume += .1f;
                                if (tempSoundVolume > 1.0f)
                                {
                                    tempSoundVolume = 1.0f;
                                }
                                this.SetSoundSettingsVolume(tempSoundVolume);
                                break;
                        }
                    }
                }
                #endregion
                #region Go back

                // B returns to the main menu once the back button has finished transitioning in.
                // The settings are saved on the way out by Settings_Exit.
                this.backButton.UpdateTransitionIn(time);
                if (this.backButton.transitionTimer.IsDone)
                {
                    if (InputManager.IsBButtonJustPressed())
                    {
                        this.goToMainMenu = true;
                        SoundManager.PlayMenuBack(false);
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Applies the level to the global sound-effect volume and records it as the settings
        /// value, which Settings_Render displays and Settings_Exit saves.
        /// </summary>
        private void SetSoundSettingsVolume(float tempSoundVolume)
        {
            SoundManager.SetGlobalSoundFXVolume(tempSoundVolume);
            SoundManager.soundSettingsVolume = tempSoundVolume;
        }

        /// <summary>
        /// Applies the level to the global music volume and records it as the settings value, which
        /// Settings_Render displays and Settings_Exit saves.
        /// </summary>
        private void SetMusicSettingsVolume(float tempMusicVolume)
        {
            SoundManager.SetGlobalMusicVolume(tempMusicVolume);
            SoundManager.musicSettingsVolume = tempMusicVolume;
        }

        /// <summary>
        /// Draws the settings panel over the menu background. Once input is live it adds the prompt
        /// that matches the selected row, then the current values as text.
        /// </summary>
        public void Settings_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            #region Trial upsell
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                DrawUpsell(device, effect);
            }
            #endregion
            else
            {
                #region Render Sprites

                RenderMenuBackground(device, effect);
                Core.spriteBatch.Draw(settingsSprite.Texture, new Rectangle(405, 53, (int)settingsSprite.Scale.X, (int)settingsSprite.Scale.Y), settingsSprite.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .1f);

                RenderMenuButtons();

                // Volume rows show the left-stick prompt and toggle rows show the press-A prompt,
                // each at the position setSettingsMenuSpritePos gave it.
                if(SettingsTurnOffTutorialHelp.transitionTimer.IsDone)
                switch (CurrentSettingsSelection)
                {
                    case ESettingsSelections.MusicVolume:
                        Core.spriteBatch.Draw(pressLStickSprite.Texture, new Rectangle((int)pressLStickSprite.Translation.X, (int)pressLStickSprite.Translation.Y,
                                (int)(pressLStickSprite.Region.Value.Width * (pressLStickSprite.Scale.X / pressLStickSprite.Region.Value.Width)), (int)(pressLStickSprite.Region.Value.Height * (pressLStickSprite.Scale.Y / pressLStickSprite.Region.Value.Height))),
                                pressLStickSprite.Region, Color.White);
                        break;
                    case ESettingsSelections.SFXVolume:
                        Core.spriteBatch.Draw(pressLStickSprite.Texture, new Rectangle((int)pressLStickSprite.Translation.X, (int)pressLStickSprite.Translation.Y,
                                (int)(pressLStickSprite.Region.Value.Width * (pressLStickSprite.Scale.X / pressLStickSprite.Region.Value.Width)), (int)(pressLStickSprite.Region.Value.Height * (pressLStickSprite.Scale.Y / pressLStickSprite.Region.Value.Height))),
                                pressLStickSprite.Region, Color.White);
                        break;
                    case ESettingsSelections.RantToggle:
                        Core.spriteBatch.Draw(pressASprite.Texture, new Rectangle((int)pressASprite.Translation.X, (int)pressASprite.Translation.Y,
                                (int)(pressASprite.Region.Value.Width * (pressASprite.Scale.X / pressASprite.Region.Value.Width)), (int)(pressASprite.Region.Value.Height * (pressASprite.Scale.Y / pressASprite.Region.Value.Height))),
                                pressASprite.Region, Color.White);
                        break;
                    case ESettingsSelections.TutorialReminderToggle:
                        Core.spriteBatch.Draw(pressASprite.Texture, new Rectangle((int)pressASprite.Translation.X, (int)pressASprite.Translation.Y,
                                (int)(pressASprite.Region.Value.Width * (pressASprite.Scale.X / pressASprite.Region.Value.Width)), (int)(pressASprite.Region.Value.Height * (pressASprite.Scale.Y / pressASprite.Region.Value.Height))),
                                pressASprite.Region, Color.White);
                        break;
                }

                #endregion

                #region Draw Text

                // Volumes are shown as whole steps out of ten: 0.7 shows as 7, and rounding hides
                // float drift such as 0.69999.
                Core.spriteBatch.DrawString(Core.font25, Math.Round(SoundManager.musicSettingsVolume * 10f).ToString(), new Vector2(700, 243), Color.Black);
                Core.spriteBatch.DrawString(Core.font25, Math.Round(SoundManager.soundSettingsVolume * 10f).ToString(), new Vector2(645, 317), Color.Black);

                // The Core flags record whether a feature is off, so ON is shown when the flag is
                // false.
                if (!Core.isMonologueSilenced)
                    Core.spriteBatch.DrawString(Core.font25, "ON", new Vector2(665, 390), Color.Black);
                else
                    Core.spriteBatch.DrawString(Core.font25, "OFF", new Vector2(665, 390), Color.Black);

                if (!Core.isTutorialTurnedOff)
                    Core.spriteBatch.DrawString(Core.font25, "ON", new Vector2(865, 465), Color.Black);
                else
                    Core.spriteBatch.DrawString(Core.font25, "OFF", new Vector2(865, 465), Color.Black);
                #endregion
            }
        }

        /// <summary>
        /// Saves on every exit from settings, even if nothing changed. AddSettings takes enabled
        /// values, so each Core turned-off flag is negated, the reverse of InitializePostLoad.
        /// </summary>
        public void Settings_Exit()
        {
            

            Core.userData.AddSettings(SoundManager.musicSettingsVolume, SoundManager.soundSettingsVolume, !Core.isTutorialTurnedOff, !Core.isMonologueSilenced, !Core.isScriptedTutorialTurnedOff, !Core.isOilTutorialTurnedOff, Core.MonologueBlockIndex);
            Core.userData.Save(Core.device);
        }

        public bool Settings_TO_MainMenu()
        {
            return goToMainMenu;
        }

        #endregion

        #region Challenges

        /// <summary>
        /// Only the switch to the completed list is cleared here; goToMainMenu is cleared by the
        /// main menu hooks.
        /// </summary>
        public void Challenges_Enter()
        {
            switchToCompletedChallenges = false;
        }

        public void Challenges_Update(GameTime time)
        {
            CheckForSignOutAndDoStuff();

            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                UpdateUpsell(time);
            }
            else
            {
                // Y draws a new active challenge set, once the get-new button has finished
                // transitioning in.
                this.challengesGetNewButton.UpdateTransitionIn(time);
                if (challengesGetNewButton.transitionTimer.IsDone)
                {
                    if (InputManager.IsYButtonJustPressed())
                    {
                        Core.challengeManager.GetNewActiveChallengeSet();
                        SoundManager.PlayMenuTickSound(false);
                    }
                }

                // The see-completed button and the X shortcut work only when at least one
                // completed challenge is saved; a null list counts as none.
                if (Core.userData.savegameData.allCompletedChallengesDescriptionsForSaveData != null && Core.userData.savegameData.allCompletedChallengesDescriptionsForSaveData.Count > 0)
                {
                    challengesSeeCompletedButton.UpdateTransitionIn(time);
                    if (this.challengesSeeCompletedButton.transitionTimer.IsDone)
                    {
                        if (InputManager.IsXButtonJustPressed())
                        {
                            SoundManager.PlayMenuTickSound(false);
                            switchToCompletedChallenges = true;
                        }
                    }
                }

                // B returns to the main menu once the back button has finished transitioning in.
                this.backButton.UpdateTransitionIn(time);
                if (this.backButton.transitionTimer.IsDone)
                {
                    if (InputManager.IsBButtonJustPressed())
                    {
                        SoundManager.PlayMenuBack(false);
                        goToMainMenu = true;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the bubble and current-challenges panel over the menu background, then the
        /// manager's current challenge list, then the buttons.
        /// </summary>
        public void Challenges_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            #region Trial upsell
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                DrawUpsell(device, effect);
            }
            #endregion
            else
            {
                RenderMenuBackground(device, effect);
                Core.spriteBatch.Draw(challengeBubbleSprite.Texture, new Rectangle(165, 120, (int)challengeBubbleSprite.Scale.X, (int)challengeBubbleSprite.Scale.Y), challengeBubbleSprite.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .11f);
                Core.spriteBatch.Draw(challengeCurrentSprite.Texture, new Rectangle(465, 145, (int)challengeCurrentSprite.Scale.X, (int)challengeCurrentSprite.Scale.Y), challengeCurrentSprite.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .1f);

                Core.challengeManager.DrawCurrentChallengesForMainMenu();
                RenderMenuButtons();
            }
        }

        /// <summary>
        /// Only these two challenge buttons are sent out. The back button is left for the next
        /// screen: ChallengesCompleted uses it, and MainMenu_Enter sends it out.
        /// </summary>
        public void Challenges_Exit()
        {
            this.challengesSeeCompletedButton.UpdateTransitionOut();
            this.challengesGetNewButton.UpdateTransitionOut();
        }

        public bool Challenges_TO_MainMenu()
        {
            return goToMainMenu;
        }

        public bool Challenges_TO_ChallengesCompleted()
        {
            return switchToCompletedChallenges;
        }

        #endregion
        #region Reset Challenges
        /// <summary>
        /// Clears the return request so a previous confirmation does not send this screen straight
        /// back.
        /// </summary>
        public void ResetChallengesConfirmation_Enter()
        {
            goToChallengePostReset = false;
        }
        /// <summary>
        /// A resets all challenge data and B cancels; either one returns to the
        /// completed-challenges screen. If both are pressed in the same frame, the reset still
        /// happens. This screen does not run the sign-out check.
        /// </summary>
        public void ResetChallengesConfirmation_Update(GameTime time)
        {
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                UpdateUpsell(time);
            }
            else
            {
                if (InputManager.IsAButtonJustPressed())
                {
                    Core.challengeManager.ResetAllChallengeData();
                    SoundManager.PlayMenuSelect(false);
                    goToChallengePostReset = true;
                }

                if (InputManager.IsBButtonJustPressed())
                {
                    SoundManager.PlayMenuBack(false);
                    goToChallengePostReset = true;
                }
            }
        }

        public void ResetChallengesConfirmation_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            #region Trial upsell
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                DrawUpsell(device, effect);
            }
            #endregion
            else
            {
                RenderMenuBackground(device, effect);
                Core.spriteBatch.Draw(challengeResetConfirmSprite.Texture, new Rectangle(30, 150, (int)challengeResetConfirmSprite.Scale.X, (int)challengeResetConfirmSprite.Scale.Y), challengeResetConfirmSprite.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .1f);

                RenderMenuButtons();
            }
        }

        public void ResetChallengesConfirmation_Exit()
        {
        }

        /// <summary>
        /// After the return, ChallengesCompleted_TO_Challenges moves on to the current list if the
        /// saved completed list is then null or empty.
        /// </summary>
        public bool ResetChallengesConfirmation_TO_ChallengesCompleted()
        {
            return goToChallengePostReset;
        }
        #endregion
        #region Completed Challenges

        /// <summary>
        /// Each visit opens on the first page with no pending switch or reset request.
        /// </summary>
        public void ChallengesCompleted_Enter()
        {
            challengesCompletedPageNumber = 0;
            switchToCurrentChallenges = false;
            showResetChallenges = false;
        }

        public void ChallengesCompleted_Update(GameTime time)
        {
            CheckForSignOutAndDoStuff();
            
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                UpdateUpsell(time);
            }
            else
            {
                #region Maintain Correct Buttons na stuffz
                // The next-page button and right-stick paging are live only while the current page
                // is not the last one; otherwise that button slides out. If the manager reports
                // page 2 as the last, right does nothing at page 2, and at page 0 the
                // previous-page button slides out.
                if (!Core.challengeManager.IsOnLastPageOfCompletedChallenges(challengesCompletedPageNumber))
                {
                    this.instructionsNextButton.UpdateTransitionIn(time);
                    if (this.instructionsNextButton.transitionTimer.IsDone)
                    {
                        if (InputManager.IsRightOnLeftStickJustPressed())
                        {
                            challengesCompletedPageNumber++;
                            SoundManager.PlayMenuTickSound(false);
                        }
                    }
                }
                else
                {
                    this.instructionsNextButton.UpdateTransitionOut();
                }
                if (challengesCompletedPageNumber > 0)
                {
                    this.instructionsLastButton.UpdateTransitionIn(time);
                    if (this.instructionsLastButton.transitionTimer.IsDone)
                    {
                        if (InputManager.IsLeftOnLeftStickJustPressed())
                        {
                            challengesCompletedPageNumber--;
                            SoundManager.PlayMenuTickSound(false);
                        }
                    }
                }
                else
                {
                    this.instructionsLastButton.UpdateTransitionOut();
                }

                // Y raises the reset request at once, but
                // ChallengesCompleted_TO_ResetChallengesConfirmation waits for the reset button's
                // transition before switching.
                if (InputManager.IsYButtonJustPressed())
                {
                    SoundManager.PlayMenuTickSound(false);
                    showResetChallenges = true;
                }

                // X works only once the see-current button's timer is done. That timer is advanced
                // below only while not all challenges are finally complete.
                if (this.challengesSeeCurrentButton.transitionTimer.IsDone)
                {
                    if (InputManager.IsXButtonJustPressed())
                    {
                        SoundManager.PlayMenuTickSound(false);
                        switchToCurrentChallenges = true;
                    }
                }
                #endregion

                #region Go back

                this.backButton.UpdateTransitionIn(time);
                if (this.backButton.transitionTimer.IsDone)
                {
                    if (InputManager.IsBButtonJustPressed())
                    {
                        SoundManager.PlayMenuBack(false);
                        goToMainMenu = true;
                    }
                }




                this.challengesResetButton.UpdateTransitionIn(time);

                // The see-current button transitions in only while some challenge is not finally
                // complete.
                if (!Core.challengeManager.IsAllChallengesFinalComplete())
                {
                    this.challengesSeeCurrentButton.UpdateTransitionIn(time);
                }

                #endregion
            }
        }

        public void ChallengesCompleted_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            #region Trial upsell
            if (Core.trialmodeTimer.IsDone && Guide.IsTrialMode)
            {
                DrawUpsell(device, effect);
            }
            #endregion
            else
            {
                RenderMenuBackground(device, effect);
                Core.spriteBatch.Draw(challengeBubbleSprite.Texture, new Rectangle(165, 120, (int)challengeBubbleSprite.Scale.X, (int)challengeBubbleSprite.Scale.Y), challengeBubbleSprite.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .11f);
                Core.spriteBatch.Draw(challengeCompletedSprite.Texture, new Rectangle(410, 128, (int)challengeCompletedSprite.Scale.X, (int)challengeCompletedSprite.Scale.Y), challengeCompletedSprite.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, .1f);

                // The manager draws the completed challenges for the current page number.
                Core.challengeManager.DrawCompletedChallenges(this.challengesCompletedPageNumber);
                RenderMenuButtons();
            }
        }

        /// <summary>
        /// Sends out the buttons this screen uses, including the paging and back buttons, so the
        /// next screen starts without them.
        /// </summary>
        public void ChallengesCompleted_Exit()
        {
            this.challengesResetButton.UpdateTransitionOut();
            this.challengesSeeCurrentButton.UpdateTransitionOut();

            instructionsNextButton.UpdateTransitionOut();
            instructionsLastButton.UpdateTransitionOut();

            this.backButton.UpdateTransitionOut();
        }

        /// <summary>
        /// Leaves for the current challenges when asked to, or when there are no completed
        /// challenges to show. With a null or empty saved list this is true at the first check, so
        /// the screen is passed through.
        /// </summary>
        public bool ChallengesCompleted_TO_Challenges()
        {
            return ((Core.userData.savegameData.allCompletedChallengesDescriptionsForSaveData == null || Core.userData.savegameData.allCompletedChallengesDescriptionsForSaveData.Count == 0) || this.switchToCurrentChallenges);
        }

        /// <summary>
        /// Needs both the Y request and the finished transition of the reset button.
        /// </summary>
        public bool ChallengesCompleted_TO_ResetChallengesConfirmation()
        {
            return (this.challengesResetButton.transitionTimer.IsDone && showResetChallenges);
        }

        public bool ChallengesCompleted_TO_MainMenu()
        {
            return goToMainMenu;
        }

        #endregion

        #endregion

        #region Upsell Screen


        /// <summary>
        /// Runs in place of a screen's update once the trial has run out. X opens the marketplace
        /// for the controlling player when Core says that player may purchase, and B exits the
        /// game. Any exception from the purchase check or the marketplace call is caught and
        /// ignored, so the screen keeps running.
        /// </summary>
        public void UpdateUpsell(GameTime time)
        {
            CheckForSignOutAndDoStuff();

            if(!Guide.IsTrialMode)
            Core.userData.Save(Core.device);

            this.BuyFullGameNoThanks.UpdateTransitionIn(time);
            this.BuyFullGameConfirm.UpdateTransitionIn(time);

            if (InputManager.IsXButtonJustPressed())
            {
                try
                {
                    SoundManager.PlayMenuSelect(false);
                    if (Core.CanPurchaseContent(InputManager.controllingPlayer))
                    {
                        Guide.ShowMarketplace(InputManager.controllingPlayer);
                    }
                }
                catch
                {
                }
                
            }

            if ( InputManager.IsBButtonJustPressed())
            {
                if(Core.trialmodeTimer.IsDone)
                    Core.instance.Exit();

            }
        }

        /// <summary>
        /// Draws the menu background, the upsell panel at its translation of (165, 120), and both
        /// upsell buttons. BuyFullGame_Render draws the same set.
        /// </summary>
        public void DrawUpsell(GraphicsDevice device, BasicEffect effect)
        {
            RenderMenuBackground(device, effect);

            Core.spriteBatch.Draw(BuyFullGameScreen.Texture, BuyFullGameScreen.Translation.ToVector2(), BuyFullGameScreen.Region,
               Color.White);
            this.BuyFullGameNoThanks.Draw();
            this.BuyFullGameConfirm.Draw();
        }

        #endregion

        #region Trial Screen

        public void BuyFullGame_Enter()
        {
        }

        /// <summary>
        /// Offers the full game from the menu. Once the game is no longer in trial mode, it saves
        /// and returns to the main menu on Start; this repeats every frame until the state changes.
        /// </summary>
        public void BuyFullGame_Update(GameTime time)
        {
            CheckForSignOutAndDoStuff();

            if (!Guide.IsTrialMode)
            {
                Core.userData.Save(Core.device);
                goToMainMenu = true;
                this.CurrentMainMenuSelection = EMainMenuSelections.Start;
            }

            this.BuyFullGameNoThanks.UpdateTransitionIn(time);
            this.BuyFullGameConfirm.UpdateTransitionIn(time);

            // X opens the marketplace when the controlling player may purchase. Exceptions are
            // caught and ignored, as in UpdateUpsell.
            if (InputManager.IsXButtonJustPressed())
            {
                try
                {
                    SoundManager.PlayMenuSelect(false);
                    if (Core.CanPurchaseContent(InputManager.controllingPlayer))
                    {
                        Guide.ShowMarketplace(InputManager.controllingPlayer);
                    }
                }
                catch
                {
                }

            }

            // B exits the game when the trial has run out or when this screen was reached through
            // Quit. Otherwise it returns to the main menu.
            if (InputManager.IsBButtonJustPressed())
            {
                if (Core.trialmodeTimer.IsDone || isTryingToQuitDuringTrial)
                {
                    Core.instance.Exit();
                }
                else
                {
                    SoundManager.PlayMenuBack(false);
                    goToMainMenu = true;
                }
            }
        }

        public void BuyFullGame_Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            RenderMenuBackground(device, effect);

            Core.spriteBatch.Draw(BuyFullGameScreen.Texture, BuyFullGameScreen.Translation.ToVector2(), BuyFullGameScreen.Region,
               Color.White);
            this.BuyFullGameNoThanks.Draw();
            this.BuyFullGameConfirm.Draw();
        }

        /// <summary>
        /// Sends both upsell buttons out so their next visit transitions them in again.
        /// </summary>
        public void BuyFullGame_Exit()
        {
            this.BuyFullGameConfirm.UpdateTransitionOut();
            this.BuyFullGameNoThanks.UpdateTransitionOut();
        }

        public bool BuyFullGame_TO_MainMenu()
        {
            // Set by B, by a sign-out, or by the game no longer being in trial mode.
            return goToMainMenu;
        }

        #endregion


    }
}
