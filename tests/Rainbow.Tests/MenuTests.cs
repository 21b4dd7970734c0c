/*
 * Tests the main menu by feeding virtual pad input to the running game through the shared fixture
 * and reading the menu's private fields on the game's thread. The constructor returns the game to
 * the main menu. Move and Choose then steer the cursor and open a screen, and each test asserts on
 * cursor, prompt positions, saved settings or game state. Tests that change global state restore
 * it afterwards, because later tests see the same game: trial mode, sound volumes, tutorial and
 * monologue flags. AsksToExit installs a component that catches and cancels exit requests, so
 * quitting can be checked without closing the game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Firewood;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using StateMachines;
using Xunit;

namespace Rainbow.Tests
{
    /// <summary>The main menu's entries, driven with the virtual pad on the running game.</summary>
    [Collection("Game")]
    public class MenuTests
    {
        /// <summary>
        /// One game instance shared by every test class in the "Game" collection, so anything a
        /// test changes stays for the tests after it.
        /// </summary>
        private readonly GameFixture game;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from the main menu even
        /// if an earlier test left another screen open.
        /// </summary>
        public MenuTests(GameFixture game)
        {
            this.game = game;
            game.ToMainMenu();
        }

        /// <summary>
        /// Reads a private field of the menu flow inside game.Do, so the value is read on the
        /// game's side rather than mid-update from the test thread.
        /// </summary>
        private T Get<T>(string field) { return game.Do(() => GameFixture.Field<T>(game.Flow, field)); }

        private EMainMenuSelections Cursor { get { return Get<EMainMenuSelections>("CurrentMainMenuSelection"); } }

        private Vector3 Position(string button) { return Get<UIButton>(button).Position; }

        private static float MusicLoop()
        {
            return GameFixture.LoopVolume("musicLoopInstances", "Audio\\BasicLoop");
        }

        /// <summary>
        /// Flicking the stick down moves the cursor one entry onward and wraps past the end. The
        /// loop stops as soon as the wanted entry is reached.
        /// </summary>
        private void Move(EMainMenuSelections entry)
        {
            // Eight flicks are more than the seven entries, so a full round always passes the
            // target. If the entry never comes up, for example BuyFullVersion outside trial, the
            // assert below fails instead of looping forever.
            for (int i = 0; i < 8 && Cursor != entry; i++)
                game.Flick(0, -1);
            Assert.Equal(entry, Cursor);
        }

        /// <summary>
        /// Opens a menu entry with A. It waits both for the new state and for the screen's last
        /// button to finish its transition, so the test's next input comes only after the screen
        /// has settled.
        /// </summary>
        private void Choose(EMainMenuSelections entry, string state, string lastButton)
        {
            Move(entry);
            game.Tap(GameFixture.A);
            game.WaitUntil(() => game.GameState == state);
            game.WaitUntil(() => GameFixture.Field<UIButton>(game.Flow, lastButton).transitionTimer.IsDone);
        }

        /// <summary>
        /// Sets both the global volume the sound system plays at and the settings value the
        /// Settings screen shows and saves, so the two stay in step.
        /// </summary>
        private void SetVolumes(float music, float sfx)
        {
            game.Do(() =>
            {
                SoundManager.SetGlobalMusicVolume(music);
                SoundManager.musicSettingsVolume = music;
                SoundManager.SetGlobalSoundFXVolume(sfx);
                SoundManager.soundSettingsVolume = sfx;
            });
        }

        /// <summary>Runs the steps with Game.Exit stopped in the frame that asks for it; true if one did.</summary>
        private bool AsksToExit(Action steps)
        {
            // The guard is added and removed inside game.Do so the component list is never changed
            // during the game's update loop.
            var guard = new ExitGuard(game.Game);
            game.Do(() => game.Game.Components.Add(guard));
            try
            {
                steps();
                // Two more frames give the guard an update after the last step, in case that
                // step's exit request only comes at the end of a frame.
                game.Frames(2);
            }
            finally
            {
                // Removing the guard in finally keeps a failed step from leaving exit requests
                // blocked for later tests.
                game.Do(() => game.Game.Components.Remove(guard));
            }
            return guard.Stopped;
        }

        [Fact]
        public void TheStickMovesTheAPromptDownTheButtonsInOrder()
        {
            Move(EMainMenuSelections.Start);
            // Listed in enum order, so index i is also the EMainMenuSelections value the cursor
            // should hold while on that button.
            string[] buttons = { "startButton", "challengesButton", "instructionsButton", "settingsButton", "aboutButton", "quitButton", "buyFullGameButton" };
            float below = 0;
            for (int i = 0; i < buttons.Length; i++)
            {
                Vector3 button = Position(buttons[i]);
                Assert.Equal((EMainMenuSelections)i, Cursor);
                // The A prompt sits 123 units left of and 28 above the selected button's position.
                Assert.Equal(new Vector3(button.X - 123, button.Y - 28, 0), Get<TextureQuad>("pressASprite").Translation);
                Assert.True(button.Y >= below, buttons[i] + " overlaps the button above it");
                // The bottom edge of this button is its Y plus its sprite's height, and the next
                // button must start at or below it.
                below = button.Y + Get<UIButton>(buttons[i]).Sprite.Scale.Y;
                game.Flick(0, -1);
            }
        }

        [Theory]
        [InlineData(true, EMainMenuSelections.BuyFullVersion)]
        [InlineData(false, EMainMenuSelections.Quit)]
        public void TheCursorWrapsAtBothEndsOverTheEntriesOfTheMode(bool trial, EMainMenuSelections last)
        {
            // Trial mode decides whether BuyFullVersion is part of the menu. The finally block
            // puts trial back on, the state the other tests expect.
            game.Do(() => Guide.IsTrialMode = trial);
            try
            {
                Move(EMainMenuSelections.Start);
                // Flicking up from Start wraps to the last entry of the current mode:
                // BuyFullVersion in trial, Quit in the full game.
                game.Flick(0, 1);
                Assert.Equal(last, Cursor);
                game.Flick(0, -1);
                Assert.Equal(EMainMenuSelections.Start, Cursor);
            }
            finally
            {
                game.Do(() => Guide.IsTrialMode = true);
            }
        }

        [Fact]
        public void HowToPlayTurnsTheSevenPagesBothWaysAndBGoesBack()
        {
            Choose(EMainMenuSelections.HowToPlay, "Instructions", "instructionsLastButton");
            // Pages run 0 to 6. Right goes to 1; left twice goes 1 to 0, then wraps to 6; right
            // from 6 wraps back to 0.
            game.Flick(1, 0);
            Assert.Equal(1, Get<int>("instructionScreenIndex"));
            game.Flick(-1, 0);
            game.Flick(-1, 0);
            Assert.Equal(6, Get<int>("instructionScreenIndex"));
            game.Flick(1, 0);
            Assert.Equal(0, Get<int>("instructionScreenIndex"));

            game.Tap(GameFixture.B);
            game.WaitUntil(() => game.GameState == "MainMenu");
        }

        [Fact]
        public void PlayWithTutorialTurnsBothTutorialsBackOnStoresThatAndStartsALevel()
        {
            game.Do(() =>
            {
                // Both tutorials start switched off, both in memory and in the save data, so the
                // test can see Play Tutorial turn each one back on.
                Core.isScriptedTutorialTurnedOff = Core.isOilTutorialTurnedOff = true;
                Core.userData.savegameData.enabledScriptedTutorial = Core.userData.savegameData.enabledOilTutorial = false;
            });
            Choose(EMainMenuSelections.HowToPlay, "Instructions", "instructionsPlayTutorialButton");

            // On the instructions screen Y starts play with the tutorials.
            game.Tap(GameFixture.Y);

            game.WaitUntil(() => game.GameState == "Level");
            Assert.False(game.Do(() => Core.isScriptedTutorialTurnedOff || Core.isOilTutorialTurnedOff));
            SaveData saved = game.Do(() => Core.userData.savegameData);
            // settingsSaved shows that the changed flags went through a save of the settings and
            // were not only set in memory.
            Assert.True(saved.enabledScriptedTutorial && saved.enabledOilTutorial && saved.settingsSaved);
            game.ToMainMenu();
        }

        [Fact]
        public void SettingsChangesVolumesAndTogglesWithPromptsBesideTheRowsAndBStoresThem()
        {
            // Volumes start at 1 so one step down gives a known 0.9. The monologue and tutorial
            // flags are recorded so the two A presses below can be checked as toggles.
            SetVolumes(1, 1);
            bool silenced = game.Do(() => Core.isMonologueSilenced), tutorialOff = game.Do(() => Core.isTutorialTurnedOff);
            Choose(EMainMenuSelections.Settings, "Settings", "SettingsTurnOffTutorialHelp");
            Vector3 music = Position("SettingsMusicButton");
            // On the music row the stick prompt sits 123 left of and 20 above the button, unlike
            // the A prompt's 28.
            Assert.Equal(new Vector3(music.X - 123, music.Y - 20, 0), Get<TextureQuad>("pressLStickSprite").Translation);

            // Sequence: left lowers music from 1 to 0.9, down moves to sound effects, left lowers
            // them to 0.9, then down and A twice toggle the two flags on the following rows.
            game.Flick(-1, 0);
            Assert.Equal(0.72f, game.Do(MusicLoop), 3);
            game.Flick(0, -1);
            game.Flick(-1, 0);
            game.Flick(0, -1);
            game.Tap(GameFixture.A);
            game.Flick(0, -1);
            game.Tap(GameFixture.A);
            Vector3 help = Position("SettingsTurnOffTutorialHelp");
            Assert.Equal(new Vector3(help.X - 123, help.Y - 28, 0), Get<TextureQuad>("pressASprite").Translation);
            game.Tap(GameFixture.B);

            game.WaitUntil(() => game.GameState == "MainMenu");
            SaveData saved = game.Do(() => Core.userData.savegameData);
            // Volumes are compared as whole tenths, so 0.9 saved as a float close to it still
            // counts as 9.
            Assert.Equal(new[] { 9.0, 9.0 }, new[] { Math.Round(saved.musicVol * 10), Math.Round(saved.sfxVol * 10) });
            // The saved "enabled" flags are the negation of the toggled in-memory "off" flags, so
            // they equal the values recorded before the toggles.
            Assert.Equal(new[] { silenced, tutorialOff }, new[] { saved.enabledMonologue, saved.enabledTutorial });
            Assert.Equal(new[] { !silenced, !tutorialOff }, game.Do(() => new[] { Core.isMonologueSilenced, Core.isTutorialTurnedOff }));
            // Puts the flags and volumes back for the tests that follow.
            game.Do(() => { Core.isMonologueSilenced = silenced; Core.isTutorialTurnedOff = tutorialOff; });
            SetVolumes(1, 1);
        }

        [Fact]
        public void VolumesStepInTenthsBetweenZeroAndTenAndMusicIsHeardAgainAfterZero()
        {
            SetVolumes(1, 1);
            Choose(EMainMenuSelections.Settings, "Settings", "SettingsTurnOffTutorialHelp");
            Func<double[]> shown = () => game.Do(() => new[] { Math.Round(SoundManager.musicSettingsVolume * 10), Math.Round(SoundManager.soundSettingsVolume * 10) });

            // Right at 10 stays at 10. Eleven lefts from 10 reach 0, the eleventh doing nothing,
            // and music then plays at 0.
            game.Flick(1, 0);
            Assert.Equal(new[] { 10.0, 10.0 }, shown());
            for (int i = 0; i < 11; i++)
                game.Flick(-1, 0);
            Assert.Equal(new[] { 0.0, 10.0 }, shown());
            Assert.Equal(0f, game.Do(() => SoundManager.musicVolume));
            // One step up from 0 has to set the music loop's volume above zero again.
            game.Flick(1, 0);
            Assert.Equal(0.08f, game.Do(MusicLoop), 3);

            // Down to the sound-effects row, where right is again held at 10 while music keeps the
            // 1 it just got.
            game.Flick(0, -1);
            game.Flick(1, 0);
            Assert.Equal(new[] { 1.0, 10.0 }, shown());
            for (int i = 0; i < 10; i++)
                game.Flick(-1, 0);
            Assert.Equal(0f, game.Do(() => SoundManager.soundVolume));
            SetVolumes(1, 1);
        }

        [Theory]
        [InlineData(true, true, false, false)]
        [InlineData(true, false, true, false)]
        public void LeavingSettingsKeepsEveryFlagThroughAddSettings(bool tutorialOff, bool silenced, bool scriptedOff, bool oilOff)
        {
            // Settings_Exit is called directly with a chosen set of flags. The flags are then put
            // back in the same game.Do, so no frame runs with the test values.
            SaveData saved = game.Do(() =>
            {
                bool[] before = { Core.isTutorialTurnedOff, Core.isMonologueSilenced, Core.isScriptedTutorialTurnedOff, Core.isOilTutorialTurnedOff };
                Core.isTutorialTurnedOff = tutorialOff;
                Core.isMonologueSilenced = silenced;
                Core.isScriptedTutorialTurnedOff = scriptedOff;
                Core.isOilTutorialTurnedOff = oilOff;
                game.Flow.Settings_Exit();
                Core.isTutorialTurnedOff = before[0];
                Core.isMonologueSilenced = before[1];
                Core.isScriptedTutorialTurnedOff = before[2];
                Core.isOilTutorialTurnedOff = before[3];
                return Core.userData.savegameData;
            });
            // Each saved "enabled" flag has to be the negation of the matching "off" flag. The two
            // data rows switch on a different pair, so any pair of flags mixed up in the save
            // fails one of the cases.
            Assert.Equal(new[] { !tutorialOff, !silenced, !scriptedOff, !oilOff, true },
                new[] { saved.enabledTutorial, saved.enabledMonologue, saved.enabledScriptedTutorial, saved.enabledOilTutorial, saved.settingsSaved });
        }

        [Fact]
        public void AboutShowsItsScreenAndBGoesBack()
        {
            Choose(EMainMenuSelections.About, "About", "backButton");
            game.Tap(GameFixture.B);
            game.WaitUntil(() => game.GameState == "MainMenu");
        }

        [Fact]
        public void QuitEndsTheFullGameAndInTrialOpensTheBuyScreenWhereBEnds()
        {
            try
            {
                // In trial, Quit opens the buy screen and asks for no exit.
                Assert.False(AsksToExit(() => Choose(EMainMenuSelections.Quit, "BuyFullGame", "BuyFullGameNoThanks")));
                // B on that screen does ask for an exit. The guard cancels it, so the game stays
                // on BuyFullGame.
                Assert.True(AsksToExit(() => game.Tap(GameFixture.B)));
                Assert.Equal("BuyFullGame", game.GameState);

                // Clears the trial-quit flag so the buy screen's quit path does not carry over
                // into the main-menu run below.
                GameFixture.SetField(game.Flow, "isTryingToQuitDuringTrial", false);
                game.ToMainMenu();
                game.Do(() => Guide.IsTrialMode = false);
                // Outside trial, Quit asks to exit straight from the menu, and with the exit
                // cancelled the state stays MainMenu.
                Assert.True(AsksToExit(() => { Move(EMainMenuSelections.Quit); game.Tap(GameFixture.A); }));
                Assert.Equal("MainMenu", game.GameState);
            }
            finally
            {
                GameFixture.SetField(game.Flow, "isTryingToQuitDuringTrial", false);
                game.Do(() => Guide.IsTrialMode = true);
            }
        }

        [Fact]
        public void BuyFullVersionAsksTheMarketplaceStaysInTrialAndBGoesBack()
        {
            Choose(EMainMenuSelections.BuyFullVersion, "BuyFullGame", "BuyFullGameNoThanks");
            // Console output is captured only while X is pressed, and restored in finally, so the
            // test can see that a Marketplace purchase was asked for.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                game.Tap(GameFixture.X);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Marketplace", output.ToString());
            Assert.True(Guide.IsTrialMode);
            Assert.Equal("BuyFullGame", game.GameState);

            // B leaves the buy screen without asking to exit, unlike B after Quit in trial.
            Assert.False(AsksToExit(() => game.Tap(GameFixture.B)));
            game.WaitUntil(() => game.GameState == "MainMenu");
        }

        /// <summary>
        /// Game component that watches the game's private exit flag and clears it, recording that
        /// an exit was asked for.
        /// </summary>
        private sealed class ExitGuard : GameComponent
        {
            /// <summary>
            /// Private field of Game that holds a pending exit request, read and written by
            /// reflection.
            /// </summary>
            private static readonly FieldInfo shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);

            public bool Stopped;

            public ExitGuard(Game game) : base(game)
            {
                // The highest update order makes this component update after every other component
                // in the frame, so it sees a request made by any of them in that frame.
                UpdateOrder = int.MaxValue;
            }

            public override void Update(GameTime gameTime)
            {
                if ((bool)shouldExit.GetValue(Game))
                {
                    // Clearing the flag within the same update cancels the request, so the game
                    // keeps running for the next test.
                    shouldExit.SetValue(Game, false);
                    Stopped = true;
                }
            }
        }
    }
}
