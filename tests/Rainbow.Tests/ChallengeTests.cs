/*
 * Tests the game's challenge rules through the running game. The shared fixture runs delegates on
 * the game thread, taps virtual pad buttons and waits on conditions. Small helpers read the
 * challenge manager's lists by field name and open only chosen challenges. WithChallenges wraps
 * every test so challenge data and the tutorial flags are cleared before the body and put back
 * after it. Some tests run their whole body on the game thread and call the manager directly. The
 * menu tests instead run on the test thread and step screen by screen, with each read of game
 * state going through game.Do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Firewood;
using Microsoft.Xna.Framework.GamerServices;
using Rainbow;
using RainbowDataModel;
using StateMachines;
using Xunit;

namespace Rainbow.Tests
{
    /// <summary>
    /// The challenges through the running game's own ChallengeManager (Core.challengeManager): in
    /// a run, on the main-menu and pause screens, in the save data, and the manager's rules.
    /// </summary>
    [Collection("Game")]
    public class ChallengeTests
    {
        /// <summary>
        /// Challenge types cast to ints, so they can index the manager's per-challenge lists such
        /// as AllChallengeTargets or ActiveChallengeComplete.
        /// </summary>
        private const int Distance = (int)ChallengeTypes.GetXTotalDistance, Tornado = (int)ChallengeTypes.EatXPeopleUsingTornado,
            Air = (int)ChallengeTypes.MaxAirtimeOfX, Eat = (int)ChallengeTypes.EatXTotalPeople;
        private readonly GameFixture game;

        public ChallengeTests(GameFixture game)
        {
            this.game = game;
        }

        private static ChallengeManager Cm { get { return Core.challengeManager; } }

        /// <summary>
        /// L&lt;T&gt;("Name") gives the manager's field of that name as a List&lt;T&gt;. The tests
        /// index these lists by challenge number and write into them as well.
        /// </summary>
        private static List<T> L<T>(string name) { return GameFixture.Field<List<T>>(Cm, name); }

        /// <summary>Marks every challenge but these final-complete and picks a new set: these.</summary>
        private static void OpenOnly(params int[] open)
        {
            // Every challenge not named here is flagged final-complete before a new set is drawn.
            // The set can then only hold the named ones. For example, OpenOnly(Distance, Tornado,
            // Air) leaves exactly those three open.
            List<bool> final = L<bool>("AllChallengeFinalComplete");
            for (int i = 0; i < final.Count; i++)
                final[i] = !open.Contains(i);
            Cm.GetNewActiveChallengeSet();
        }

        /// <summary>
        /// Runs the body on the game thread with the scripted tutorial off and clean challenge data,
        /// and leaves clean challenge data and the flags as they were.
        /// </summary>
        private void WithChallenges(Action body, bool onGameThread = true)
        {
            // Each test starts from the main menu, a known screen, before the flags are read.
            game.ToMainMenu();
            // The order here is scripted tutorial, oil tutorial, challenge intro, and the finally
            // block restores them by the same indices.
            bool[] flags = game.Do(() => new[] { Core.isScriptedTutorialTurnedOff, Core.isOilTutorialTurnedOff, Core.doChallengeIntro });
            // The scripted tutorial is switched off because, as the star test shows, no challenge
            // counts while it is on.
            game.Do(() => { Core.isScriptedTutorialTurnedOff = true; Cm.ResetAllChallengeData(); });
            try
            {
                // Menu-driven tests pass false so their body can tap and wait between separate
                // game.Do calls.
                if (onGameThread)
                    game.Do(body);
                else
                    body();
            }
            finally
            {
                // This runs in finally, so a failed assertion still leaves no completed challenges
                // or changed flags for the next test in the Game collection.
                game.Do(() =>
                {
                    Cm.ResetAllChallengeData();
                    Core.isScriptedTutorialTurnedOff = flags[0];
                    Core.isOilTutorialTurnedOff = flags[1];
                    Core.doChallengeIntro = flags[2];
                });
            }
        }

        private void Select(EMainMenuSelections item)
        {
            // The highlighted main-menu item is written directly instead of being reached with the
            // stick; A then confirms it.
            game.Do(() => GameFixture.SetField(game.Flow, "CurrentMainMenuSelection", item));
            game.Tap(GameFixture.A);
        }

        private void WaitButton(object owner, string button)
        {
            // Tests call this before tapping on a newly shown screen, waiting until that button's
            // transition has finished.
            game.WaitUntil(() => GameFixture.Field<UIButton>(owner, button).transitionTimer.IsDone);
        }

        [Fact]
        public void InARunTheActiveSetCountsShowsToastsFillsTheResultsAndYGetsANewSet()
        {
            // The distance target list is changed in place below. Its first value is saved here,
            // outside WithChallenges, and written back in the outer finally.
            List<int> distanceTargets = game.Do(() => L<List<int>>("AllChallengeTargets")[Distance]);
            int firstTarget = distanceTargets[0];
            WithChallenges(() =>
            {
                try
                {
                    game.Do(() =>
                    {
                        Core.isOilTutorialTurnedOff = true;
                        Core.doChallengeIntro = true;
                        distanceTargets[0] = 1; // a one-mile first target keeps the run short
                        // With only three challenges open, the set drawn here must be exactly
                        // these three, which is checked once the intro is up.
                        OpenOnly(Distance, Tornado, Air);
                    });
                    Select(EMainMenuSelections.Start);
                    // doChallengeIntro being true makes the run open on the intro screen, not at
                    // Idle.
                    game.WaitUntil(() => game.LevelState == "ChallengeIntro");
                    Assert.Equal(new[] { Distance, Tornado, Air }, game.Do(() => L<int>("ActiveChallengeIndices").OrderBy(i => i).ToArray()));
                    LevelFlow level = game.Level;
                    // The intro's minimum time is waited out before A moves the run on to Idle.
                    game.WaitUntil(() => GameFixture.Field<GameTimer>(level, "tutorialHowToTimerMin").IsDone);
                    game.Tap(GameFixture.A);
                    game.WaitUntil(() => game.LevelState == "Idle");

                    // Distance counts in LevelFlow, tornado eating in Level, air fills in AirTimeBonus;
                    // the tornado is kept going and the cloud kept alive until all three are met.
                    bool toast = false;
                    game.WaitUntil(() =>
                    {
                        level.isTornadoTown = true;
                        GameFixture.Field<GameTimer>(level, "timerTornadoPowerUp").Reset();
                        level.cloud.life = GameParams.Active.MaxLife;
                        // The result is ORed in every frame because a toast lasts only a while; a
                        // toast seen in any frame is enough.
                        toast |= Cm.IsToastInProgress();
                        return Cm.IsAllActiveChallengesComplete();
                    }, 30);
                    Assert.True(toast);
                    // The stored description shows the lowered target, with X replaced by 1.
                    Assert.Contains("Travel 1 miles in one run", game.Do(() => L<string>("AllCompletedChallengesDescriptionsForSaveData")));

                    // Zero life ends the run, which leads on to the results screen.
                    game.Do(() => level.cloud.life = 0);
                    game.WaitUntil(() => game.LevelState == "ChallengeResults");
                    // Waits for the fill bar animation to finish and for the three active
                    // challenges' bars to reach at least full. The filter on index skips every
                    // other challenge's multiplier.
                    game.WaitUntil(() => Cm.FillBarTimer.IsDone && L<float>("ActiveChallengeFillBarWidthMultipliers").Where((m, i) => new[] { Distance, Tornado, Air }.Contains(i)).All(m => m >= 1f));

                    // Y on the results screen asks for a new set. The other twelve challenges are
                    // still final-complete, so the set is the same three again, each with no
                    // progress and on target index 1 after one completion.
                    game.Tap(GameFixture.Y);
                    Assert.True(game.Do(() => Cm.IsNoProgressOnActiveChallenges() && L<int>("ActiveChallengeIndices").All(i => L<int>("AllChallengeCurrentTarget")[i] == 1)));
                    // A then leaves the results for the score screen.
                    game.Tap(GameFixture.A);
                    game.WaitUntil(() => game.LevelState == "ScoreScreen");
                }
                finally
                {
                    // Puts back the first distance target saved before the run.
                    game.Do(() => distanceTargets[0] = firstTarget);
                }
            }, false);
        }

        [Fact]
        public void FromTheMainMenuChallengesShowsTheCompletedPagesOrTheCurrentSetAndCanResetAll()
        {
            WithChallenges(() =>
            {
                GameFlow flow = game.Flow;
                // On this screen, X with nothing completed yet must leave the state at Challenges.
                Select(EMainMenuSelections.Challenges);
                game.WaitUntil(() => game.GameState == "Challenges");
                WaitButton(flow, "challengesGetNewButton");
                game.Tap(GameFixture.X);
                Assert.Equal("Challenges", game.GameState);

                // A large increment completes the first active challenge, so Y has something to
                // replace.
                game.Do(() => Cm.IncrimentChallenge((ChallengeTypes)L<int>("ActiveChallengeIndices")[0], 1000));
                game.Tap(GameFixture.Y);
                // Y draws a fresh set of three with none of them complete.
                Assert.True(game.Do(() => L<int>("ActiveChallengeIndices").Count == 3 && !L<bool>("ActiveChallengeComplete").Contains(true)));

                // Four completed: two pages.
                game.Do(() =>
                {
                    // Completing the three new ones makes four entries in the completed list.
                    foreach (int i in L<int>("ActiveChallengeIndices"))
                        Cm.IncrimentChallenge((ChallengeTypes)i, 1000);
                });
                WaitButton(flow, "challengesSeeCompletedButton");
                game.Tap(GameFixture.X);
                game.WaitUntil(() => game.GameState == "ChallengesCompleted");
                WaitButton(flow, "instructionsNextButton");
                // Two flicks right from page 0 stop at page 1, the last of the two pages.
                game.Flick(1, 0);
                game.Flick(1, 0);
                Assert.Equal(1, game.Do(() => GameFixture.Field<int>(flow, "challengesCompletedPageNumber")));
                WaitButton(flow, "instructionsLastButton");
                // One flick left goes back to page 0.
                game.Flick(-1, 0);
                Assert.Equal(0, game.Do(() => GameFixture.Field<int>(flow, "challengesCompletedPageNumber")));

                // X switches between the current set and the completed pages, each time after the
                // button's transition.
                WaitButton(flow, "challengesSeeCurrentButton");
                game.Tap(GameFixture.X);
                game.WaitUntil(() => game.GameState == "Challenges");
                WaitButton(flow, "challengesSeeCompletedButton");
                game.Tap(GameFixture.X);
                game.WaitUntil(() => game.GameState == "ChallengesCompleted");

                // Y on the completed pages asks for confirmation; B cancels and the four
                // completions stay.
                game.Tap(GameFixture.Y);
                game.WaitUntil(() => game.GameState == "ResetChallengesConfirmation");
                game.Tap(GameFixture.B);
                game.WaitUntil(() => game.GameState == "ChallengesCompleted");
                Assert.Equal(4, game.Do(() => L<string>("AllCompletedChallengesDescriptionsForSaveData").Count));
                // This time A confirms, which empties the completed list and sets every current
                // target index back to 0.
                game.Tap(GameFixture.Y);
                game.WaitUntil(() => game.GameState == "ResetChallengesConfirmation");
                game.Tap(GameFixture.A);
                game.WaitUntil(() => game.GameState == "Challenges");
                Assert.True(game.Do(() => L<string>("AllCompletedChallengesDescriptionsForSaveData").Count == 0 && L<int>("AllChallengeCurrentTarget").All(t => t == 0)));

                // B leaves the challenges screens for the main menu.
                WaitButton(flow, "backButton");
                game.Tap(GameFixture.B);
                game.WaitUntil(() => game.GameState == "MainMenu");
            }, false);
        }

        [Fact]
        public void ThePauseMenuShowsTheCurrentSetAndBGoesBack()
        {
            WithChallenges(() =>
            {
                // With the intro off, the run opens straight at Idle.
                game.Do(() => Core.doChallengeIntro = false);
                Select(EMainMenuSelections.Start);
                game.WaitUntil(() => game.LevelState == "Idle");
                LevelFlow level = game.Level;
                game.Tap(GameFixture.Start);
                game.WaitUntil(() => game.LevelState == "Pause");
                WaitButton(level, "resumeButton");
                // One flick down, then A, opens the challenges panel. The panel is a flag on the
                // level rather than a level state, so LevelState is still Pause after B closes it.
                game.Flick(0, -1);
                game.Tap(GameFixture.A);
                Assert.True(game.Do(() => GameFixture.Field<bool>(level, "isPauseChallengeDisplaying")));
                WaitButton(level, "pauseChallengesBackButton");
                game.Tap(GameFixture.B);
                Assert.False(game.Do(() => GameFixture.Field<bool>(level, "isPauseChallengeDisplaying")));
                Assert.Equal("Pause", game.LevelState);
            }, false);
        }

        [Fact]
        public void TargetsStarsAndTheCompletedListGoIntoTheSaveAndComeBackOnTheNextLoad()
        {
            // The save file's bytes are kept so that after the test the file can be restored, or
            // deleted if it did not exist.
            string file = Path.Combine(GameFixture.SaveDir, "Rainbow Rapture Saves", "appsettings.xml");
            byte[] before = File.Exists(file) ? File.ReadAllBytes(file) : null;
            WithChallenges(() =>
            {
                // Completes the first active challenge once; its description is the one expected
                // back after the reload.
                int type = L<int>("ActiveChallengeIndices")[0];
                Cm.IncrimentChallenge((ChallengeTypes)type, 1000);
                string done = L<string>("AllCompletedChallengesDescriptionsForSaveData")[0];
                // Copies the challenge data into the save data before writing it.
                Cm.SaveChallengeData();
                // Trial mode is turned off only around the save and is set back to true even if
                // the save throws.
                Guide.IsTrialMode = false;
                try { Core.userData.Save(Core.device); }
                finally { Guide.IsTrialMode = true; }

                // Wipes the live challenge data, loads the file back and reinitialises the
                // manager, so every value asserted below came from the file.
                Cm.ResetAllChallengeData();
                Core.userData.savegameData = ApplicationData.Load(Core.device);
                Cm.Initialize();
                // One completion gives target index 1, one description, star level 0 for the first
                // star, and one date.
                Assert.Equal(1, L<int>("AllChallengeCurrentTarget")[type]);
                Assert.Equal(new[] { done }, L<string>("AllCompletedChallengesDescriptionsForSaveData"));
                Assert.Equal(new[] { 0 }, L<int>("AllCompletedChallengeStarLevelsForSaveData"));
                Assert.Single(L<string>("AllCompletedChallengeDatesForSaveData"));
            });
            // This runs after WithChallenges has already reset the challenge data.
            if (before == null)
                File.Delete(file);
            else
                File.WriteAllBytes(file, before);
        }

        [Fact]
        public void AMetTargetRaisesTheStarOnceAndTheThirdStarMakesTheChallengeFinalComplete()
        {
            WithChallenges(() =>
            {
                // Only three are open, so Eat stays in every new set until its third star makes it
                // final-complete.
                OpenOnly(Distance, Eat, Air);
                List<int> targets = L<List<int>>("AllChallengeTargets")[Eat];
                for (int star = 0; star < 3; star++)
                {
                    // Adding the target minus one leaves the challenge one short. For example,
                    // with a target of 10, it gets 9 and is still incomplete, then the next 1
                    // completes it.
                    Cm.IncrimentChallenge(ChallengeTypes.EatXTotalPeople, targets[star] - 1);
                    Assert.False(L<bool>("ActiveChallengeComplete")[Eat]);
                    Cm.IncrimentChallenge(ChallengeTypes.EatXTotalPeople, 1);
                    // Counts after completion must not raise the star again, since each loop adds
                    // exactly one completed entry.
                    Cm.IncrimentChallenge(ChallengeTypes.EatXTotalPeople, 1000);
                    Assert.True(L<bool>("ActiveChallengeComplete")[Eat]);
                    Assert.Equal(star + 1, L<int>("AllChallengeCurrentTarget")[Eat]);
                    Assert.Equal(star + 1, L<int>("AllCompletedChallengeStarLevelsForSaveData").Count);
                    // The star level recorded for each completion is the index of the target just
                    // met: 0, then 1, then 2.
                    Assert.Equal(star, L<int>("AllCompletedChallengeStarLevelsForSaveData").Last());
                    Assert.Equal(star == 2, L<bool>("AllChallengeFinalComplete")[Eat]);
                    // A new set is drawn for the next star; after the third star Eat is
                    // final-complete and drops out.
                    Cm.GetNewActiveChallengeSet();
                }
                // Only Distance and Air remain open, so the set holds two.
                Assert.Equal(new[] { Distance, Air }, L<int>("ActiveChallengeIndices").OrderBy(i => i));

                // With the scripted tutorial on nothing counts.
                Core.isScriptedTutorialTurnedOff = false;
                Cm.IncrimentChallenge(ChallengeTypes.GetXTotalDistance, 1000);
                // The increment is ignored, so the active set still shows no progress.
                Assert.True(Cm.IsNoProgressOnActiveChallenges());
            });
        }

        [Fact]
        public void EveryDescriptionShowsTheCurrentTargetInPlaceOfX()
        {
            WithChallenges(() =>
            {
                List<string> templates = L<string>("AllChallengeDescriptions"), shown = L<string>("AllChallengeDescriptionsActive");
                for (int star = 0; star < 3; star++)
                {
                    // Every challenge is put on the same target index: 0, then 1, then 2.
                    for (int i = 0; i < 15; i++)
                        L<int>("AllChallengeCurrentTarget")[i] = star;
                    // The fifteen challenges are opened three at a time, so each one is active
                    // once for every star.
                    for (int first = 0; first < 15; first += 3)
                    {
                        OpenOnly(first, first + 1, first + 2);
                        foreach (int i in L<int>("ActiveChallengeIndices"))
                        {
                            Assert.Contains("X", templates[i]);
                            // For example, "Travel X miles in one run" with target 1 is shown as
                            // "Travel 1 miles in one run".
                            Assert.Equal(templates[i].Replace("X", L<List<int>>("AllChallengeTargets")[i][star].ToString()), shown[i]);
                        }
                    }
                }
            });
        }

        [Fact]
        public void ANewSetHoldsDistinctOpenChallengesAsManyAsAreOpenUpToThree()
        {
            WithChallenges(() =>
            {
                // A fixed seed makes the 200 rounds the same on every run.
                Random rand = new Random(7);
                List<bool> final = L<bool>("AllChallengeFinalComplete");
                for (int round = 0; round < 200; round++)
                {
                    // round % 6 gives 0 to 5. Rounds 0, 1 and 2 open exactly that many challenges;
                    // rounds 3 to 5 open a random 3 to 15, since rand.Next(13) gives 0 to 12.
                    int open = round % 6; // 0..2 open challenges left, or more
                    List<int> openOnes = Enumerable.Range(0, 15).OrderBy(i => rand.Next()).Take(open < 3 ? open : 3 + rand.Next(13)).ToList();
                    OpenOnly(openOnes.ToArray());
                    List<int> active = L<int>("ActiveChallengeIndices");
                    // With none open the set is empty; with any number from 3 up it holds three
                    // distinct challenges, none of them final-complete.
                    Assert.Equal(Math.Min(3, openOnes.Count), active.Count);
                    Assert.Equal(active.Count, active.Distinct().Count());
                    Assert.DoesNotContain(active, i => final[i]);
                }
            });
        }

        [Fact]
        public void TheCompletedListHasPagesOfThree()
        {
            WithChallenges(() =>
            {
                List<string> done = L<string>("AllCompletedChallengesDescriptionsForSaveData");
                foreach (int count in new[] { 0, 3, 4, 6, 7 })
                {
                    done.Clear();
                    // Only the count matters for paging, so the entries are placeholders.
                    done.AddRange(Enumerable.Repeat("d", count));
                    // The last page index is ceil(count / 3) - 1, but never below 0. That gives 0
                    // for 0 and for 3 entries, 1 for 4 and for 6, and 2 for 7.
                    int last = Math.Max(0, (count + 2) / 3 - 1);
                    // Every page from the last one up, including pages past the end, counts as the
                    // last page.
                    for (int page = 0; page < 4; page++)
                        Assert.Equal(page >= last, Cm.IsOnLastPageOfCompletedChallenges(page));
                }
            });
        }
    }
}
