/*
 * Tests saving and loading of settings, scores, challenge targets and stats to the save file, and
 * how the game behaves in trial mode, both through the running game. Settings are changed through
 * the menu or set directly, the in-memory values are put back, and a restart at the title screen
 * reads the save again. Further tests cover a save made in trial, a save folder that cannot be
 * created and the trial timer running out. Each test puts back trial mode, the save directory, the
 * save file and the values it changed, because the game is shared across the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Firewood;
using Microsoft.Xna.Framework.GamerServices;
using StateMachines;
using Xunit;

namespace Rainbow.Tests
{
    /// <summary>Saving and loading through the storage stand-in, and the trial.</summary>
    [Collection("Game")]
    public class SaveTests
    {
        /// <summary>
        /// Path of the save file inside the directory the fixture points the game's saves at.
        /// </summary>
        private static readonly string SaveFile = Path.Combine(GameFixture.SaveDir, "Rainbow Rapture Saves", "appsettings.xml");
        private readonly GameFixture game;

        public SaveTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Sets the menu cursor directly instead of flicking to it, then presses A to open the
        /// entry.
        /// </summary>
        private void Select(EMainMenuSelections item)
        {
            game.Do(() => GameFixture.SetField(game.Flow, "CurrentMainMenuSelection", item));
            game.Tap(GameFixture.A);
        }

        /// <summary>
        /// Sets the game waiting for input at the title and presses Start, then waits until the
        /// wait ends and runs two more frames. This is the start that the tests expect to load the
        /// save again.
        /// </summary>
        private void StartAtTitle()
        {
            game.Do(() => Core.isWaitingForInput = true);
            game.Tap(GameFixture.Start);
            game.WaitUntil(() => !Core.isWaitingForInput);
            game.Frames(2);
        }

        [Fact]
        public void LeavingSettingsOutOfTrialSavesAndTheNextStartLoadsIt()
        {
            game.ToMainMenu();
            float music = 0;
            bool tutorialOff = false;
            int target = 0;
            // The first challenge's current target, read from a private list in the challenge
            // manager.
            List<int> Targets() { return GameFixture.Field<List<int>>(Core.challengeManager, "AllChallengeCurrentTarget"); }
            try
            {
                game.Do(() =>
                {
                    if (File.Exists(SaveFile))
                        File.Delete(SaveFile);
                    Guide.IsTrialMode = false;
                    music = SoundManager.musicVolume;
                    tutorialOff = Core.isTutorialTurnedOff;
                    target = Targets()[0];
                    // Flips the target between 0 and 1, so the loaded value can be told apart from
                    // the one before the save.
                    Targets()[0] = target == 0 ? 1 : 0;
                    Core.challengeManager.SaveChallengeData();
                    Core.userData.AddScore(4321);
                    Core.userData.savegameData.totalPeopleEaten = 77;
                });
                Select(EMainMenuSelections.Settings);
                game.WaitUntil(() => game.GameState == "Settings" && GameFixture.Field<UIButton>(game.Flow, "SettingsTurnOffTutorialHelp").transitionTimer.IsDone
                    && GameFixture.Field<UIButton>(game.Flow, "backButton").transitionTimer.IsDone);
                // Left lowers music by one step. Up wraps to the bottom row, where A toggles the
                // tutorial flag. B then leaves Settings, which saves because trial is off.
                game.Flick(-1, 0);
                game.Flick(0, 1);
                game.Tap(GameFixture.A);
                game.Tap(GameFixture.B);
                game.WaitUntil(() => game.GameState == "MainMenu");
                Assert.True(File.Exists(SaveFile));

                // The data in memory goes back to what it was; the next start reads the save.
                game.Do(() =>
                {
                    Core.isTutorialTurnedOff = tutorialOff;
                    SoundManager.musicSettingsVolume = music;
                    Targets()[0] = target;
                    Core.userData.savegameData.totalPeopleEaten = 0;
                });
                StartAtTitle();
                game.Do(() =>
                {
                    // Expected music is one step below the old value, or 0 when that is within
                    // 0.05 of zero or below it. Example: 1 gives 0.9, while 0.1 or 0 both give 0.
                    Assert.Equal(music - .1f <= .05f ? 0f : music - .1f, SoundManager.musicSettingsVolume, 3);
                    Assert.Equal(!tutorialOff, Core.isTutorialTurnedOff);
                    Assert.Equal(target == 0 ? 1 : 0, Targets()[0]);
                    Assert.Contains(4321, Core.userData.savegameData.topScores);
                    Assert.Equal(77, Core.userData.savegameData.totalPeopleEaten);

                    // A save cut short loads as the defaults, and the file is closed again.
                    File.WriteAllText(SaveFile, "<SaveData><topScores>");
                    // A save cut off mid-element loads with settingsSaved false.
                    Assert.False(ApplicationData.Load(Core.device).settingsSaved);
                    // Opening the file with no sharing only works if loading left no handle open
                    // on it.
                    using (File.Open(SaveFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                });
            }
            finally
            {
                game.Do(() =>
                {
                    Guide.IsTrialMode = true;
                    if (File.Exists(SaveFile))
                        File.Delete(SaveFile);
                    Core.isTutorialTurnedOff = tutorialOff;
                    SoundManager.SetGlobalMusicVolume(music);
                    SoundManager.musicSettingsVolume = music;
                    Targets()[0] = target;
                });
            }
        }

        [Fact]
        public void InTrialASaveWritesNothing()
        {
            game.ToMainMenu();
            game.Do(() =>
            {
                if (File.Exists(SaveFile))
                    File.Delete(SaveFile);
                Assert.NotNull(Core.device);
                // Trial is on here, because every test puts it back on. A save with a storage
                // device present must still not create the file.
                Core.userData.Save(Core.device);
            });
            Assert.False(File.Exists(SaveFile));
        }

        [Fact]
        public void WithNoStorageDeviceTheGameGoesOnWithDefaults()
        {
            game.ToMainMenu();
            // GetTempFileName creates a file, so a "saves" folder beneath that path cannot be
            // created, and the game is left with no storage device.
            string blocker = Path.GetTempFileName();
            try
            {
                Environment.SetEnvironmentVariable("RAINBOW_SAVE_DIR", Path.Combine(blocker, "saves"));
                StartAtTitle();
                game.Do(() =>
                {
                    Assert.Null(Core.device);
                    Assert.False(Core.GetStorageDeviceRequested);
                    Assert.False(Core.userData.savegameData.settingsSaved);
                    Assert.Empty(Core.userData.savegameData.topScores);
                });
                // The menu still answers input: one flick down from the first entry selects
                // Challenges.
                game.Flick(0, -1);
                Assert.Equal(EMainMenuSelections.Challenges, game.Do(() => GameFixture.Field<EMainMenuSelections>(game.Flow, "CurrentMainMenuSelection")));
            }
            finally
            {
                // Points saves back at the fixture's directory and restarts at the title so a
                // storage device is obtained again, before the blocking file is deleted.
                Environment.SetEnvironmentVariable("RAINBOW_SAVE_DIR", GameFixture.SaveDir);
                StartAtTitle();
                File.Delete(blocker);
            }
            Assert.NotNull(game.Do(() => Core.device));
        }

        [Fact]
        public void WhenTheTrialTimerEndsTheUpsellTakesThePlaceOfTheMenuAndOfPlay()
        {
            game.ToMainMenu();
            UIButton upsell = game.Do(() => GameFixture.Field<UIButton>(game.Flow, "BuyFullGameConfirm"));
            int left = game.Do(() => Core.trialmodeTimer.Remaining);
            try
            {
                game.Do(() =>
                {
                    // The upsell's transition out is started and the timer is set to one left, so
                    // the timer runs out on the menu with Start selected.
                    upsell.UpdateTransitionOut();
                    GameFixture.SetField(game.Flow, "CurrentMainMenuSelection", EMainMenuSelections.Start);
                    Core.trialmodeTimer.Remaining = 1;
                });
                game.WaitUntil(() => upsell.transitionTimer.IsDone);
                // With the trial over, A on Start and X both leave the game on the main menu, and
                // X does not end trial mode.
                game.Tap(GameFixture.A);
                game.Tap(GameFixture.X);
                Assert.Equal("MainMenu", game.GameState);
                Assert.True(game.Do(() => Guide.IsTrialMode));

                game.Do(() => Core.trialmodeTimer.Remaining = left);
                game.Tap(GameFixture.A);
                // Runs until the level state is reached, then ends the trial timer in that same
                // check so it runs out at the very start of play.
                game.WaitUntil(() =>
                {
                    if (game.GameState != "Level")
                        return false;
                    upsell.UpdateTransitionOut();
                    Core.trialmodeTimer.Remaining = 1;
                    return true;
                });
                game.WaitUntil(() => upsell.transitionTimer.IsDone);
                GameTimer intro = GameFixture.Field<GameTimer>(game.Level, "introTransitionTimer");
                string state = game.LevelState;
                int introLeft = game.Do(() => intro.Remaining);
                // Over ten frames the level's intro timer and the level state must both stay where
                // they were, so play does not go on while the trial has run out.
                game.Frames(10);
                Assert.True(introLeft > 0);
                Assert.Equal(introLeft, game.Do(() => intro.Remaining));
                Assert.Equal(state, game.LevelState);
            }
            finally
            {
                game.Do(() => Core.trialmodeTimer.Remaining = left);
            }
        }
    }
}
