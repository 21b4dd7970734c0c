/*
 * Plays real runs of the game through the shared fixture. It checks diving, ground contact, life,
 * pick-ups, power-ups, tutorials, hints, the monologue, pause, death and scores. Each test calls
 * Play, which sets the tutorial flags and starts a run from the main menu. The test then moves the
 * cloud by writing its position and velocity and reads private fields by name. Helpers find ground
 * points and items by walking the progression's hill levels. The constructor saves every flag Play
 * changes, and Dispose, which xUnit calls after each test, lets go of A, returns to the main menu
 * and restores those flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Firewood;
using Microsoft.Xna.Framework;
using Rainbow;
using StateMachines;
using Xunit;
using F = Rainbow.Tests.GameFixture;

namespace Rainbow.Tests
{
    /// <summary>
    /// A level played from the main menu on the virtual pad. Each test starts its own short run,
    /// places the cloud where its job happens, and ends back at the main menu.
    /// </summary>
    [Collection("Game")]
    public class LevelTests : IDisposable
    {
        private readonly GameFixture game;
        private readonly bool[] flags;
        private readonly bool intro;

        public LevelTests(GameFixture game)
        {
            this.game = game;
            // Saved in the same order that Dispose writes them back.
            flags = game.Do(() => new[] { Core.isScriptedTutorialTurnedOff, Core.isTutorialTurnedOff, Core.isMonologueSilenced, Core.isOilTutorialTurnedOff });
            intro = game.Do(() => Core.doChallengeIntro);
        }

        public void Dispose()
        {
            // A may still be held from a Press when a test ends, so it is let go before leaving
            // the run.
            game.Release(F.A);
            game.ToMainMenu();
            game.Do(() =>
            {
                Core.isScriptedTutorialTurnedOff = flags[0];
                Core.isTutorialTurnedOff = flags[1];
                Core.isMonologueSilenced = flags[2];
                Core.isOilTutorialTurnedOff = flags[3];
                Core.doChallengeIntro = intro;
            });
        }

        /// <summary>Picks Start on the main menu with A and waits for the run's first screen.</summary>
        private LevelFlow Play(bool scripted = false, bool challengeIntro = false, bool help = false)
        {
            game.ToMainMenu();
            game.Do(() =>
            {
                // scripted turns on both the scripted and the oil tutorials. help turns the hint
                // prompts on by clearing isTutorialTurnedOff. The monologue always starts
                // unsilenced.
                Core.isScriptedTutorialTurnedOff = !scripted;
                Core.doChallengeIntro = challengeIntro;
                Core.isTutorialTurnedOff = !help;
                Core.isMonologueSilenced = false;
                Core.isOilTutorialTurnedOff = !scripted;
                // Start is highlighted directly, so a single A begins the run.
                F.SetField(game.Flow, "CurrentMainMenuSelection", EMainMenuSelections.Start);
            });
            game.Tap(F.A);
            // The first state depends on the flags: DiveTutorial when scripted, else
            // ChallengeIntro when the intro is on, else Idle.
            game.WaitUntil(() => game.LevelState == (scripted ? "DiveTutorial" : challengeIntro ? "ChallengeIntro" : "Idle"));
            return game.Level;
        }

        private static IEnumerable Levels(LevelFlow lf)
        {
            // The progression's level list holds the hill pieces the run is built from; the
            // helpers below search them in order.
            return F.Field<IList>(F.Field<object>(lf, "progression"), "levels");
        }

        private static PointTangent Ground(LevelFlow lf, float x)
        {
            foreach (object level in Levels(lf))
            {
                // GetHillAt is called by reflection because the level type is not named here. The
                // first level whose hill has a point at x gives the ground there.
                PointTangent? p = ((Hill)level.GetType().GetMethod("GetHillAt").Invoke(level, new object[] { x })).GetPointAtX(x);
                if (p.HasValue)
                    return p.Value;
            }
            // Throws when no level has ground at x, for example past the last hill.
            throw new ArgumentException("no ground at " + x);
        }

        /// <summary>The first x past `from` whose ground tangent passes the test.</summary>
        private static float FindX(LevelFlow lf, float from, Func<Vector2, bool> slope)
        {
            float x = from;
            // Steps forward 5 units at a time with no upper limit. If no slope passes the test,
            // the search ends only when Ground throws past the last hill.
            while (!slope(Ground(lf, x).T))
                x += 5;
            return x;
        }

        private static List<PickUp> Items(LevelFlow lf, string list)
        {
            // Gathers the named list from every level into one list.
            return Levels(lf).Cast<object>().SelectMany(l => F.Field<List<PickUp>>(l, list)).ToList();
        }

        /// <summary>The first person or power-up of this key well ahead of the cloud.</summary>
        private static PickUp Ahead(LevelFlow lf, string key, float by = 300)
        {
            // The key PickUp1 is a person, looked up in pickUps; every other key is looked up in
            // powerUps.
            string list = key == "PickUp1" ? "pickUps" : "powerUps";
            // Items already taken or being taken are skipped, as are items within `by` of the
            // cloud, so the cloud has room to be moved onto them. First throws if there is no such
            // item.
            return Items(lf, list).First(p => p.Key == key && !p.isGettingCollected && !p.isPickedUp && p.Position.X > lf.cloud.Position.X + by);
        }

        private static void Place(LevelFlow lf, float x, float height, Vector3 velocity)
        {
            // The height is measured above the ground at x, not above the cloud's current y.
            lf.cloud.Position = new Vector3(x, Ground(lf, x).P.Y + height, 0);
            lf.cloud.Velocity = velocity;
        }

        /// <summary>A taps through the challenge results (Y once A alone can't leave them).</summary>
        private void PastResults()
        {
            game.WaitUntil(() => game.LevelState == "ChallengeResults" || game.LevelState == "ScoreScreen", 5);
            // The taps go A, A, A, Y and then repeat, since i % 4 is 3 on every fourth tap. There
            // is no limit, and the loop stops once the state has left ChallengeResults.
            for (int i = 0; game.LevelState == "ChallengeResults"; i++)
                game.Tap(i % 4 == 3 ? F.Y : F.A);
        }

        /// <summary>Waits out a tutorial screen's minimum time, after which it takes A.</summary>
        private void Ready(LevelFlow lf)
        {
            game.WaitUntil(() => F.Field<GameTimer>(lf, "tutorialHowToTimerMin").IsDone);
        }

        private static List<AngelPowerUp> Angels(LevelFlow lf)
        {
            return F.Field<List<AngelPowerUp>>(lf, "angelPowerUpList");
        }

        /// <summary>What the window does on losing or getting back its focus.</summary>
        private static void Focus(Game core, bool active)
        {
            // Platform is a non-public field of the MonoGame Game. Setting its IsActive by
            // reflection stands in for the window losing or regaining focus.
            object platform = typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(core);
            platform.GetType().GetProperty("IsActive").SetValue(platform, active);
        }

        // ---- jobs ----

        [Fact]
        public void FirstPlayRunsTheTwoPageDiveTutorialAndHoldingAStartsTheDive()
        {
            LevelFlow lf = Play(scripted: true);
            Ready(lf);
            // The first A turns to the tutorial's second page without leaving DiveTutorial.
            game.Tap(F.A);
            Assert.True(game.Do(() => F.Field<bool>(lf, "isIntroTutorialOnPage2")));
            Assert.Equal("DiveTutorial", game.LevelState);

            Ready(lf);
            // Press holds A down, where Tap would let it go. The dive starts from the hold, and
            // Dispose releases A.
            game.Press(F.A);

            game.WaitUntil(() => game.LevelState != "DiveTutorial");
            Assert.Contains(game.LevelState, new[] { "Idle", "ReleaseTutorial" });
        }

        [Fact]
        public void LaterRunsShowTheChallengeIntroOnceASessionThenTheCameraTransition()
        {
            LevelFlow lf = Play(challengeIntro: true);
            Ready(lf);
            game.Tap(F.A);
            // A leaves the intro for the camera transition, which then reaches Idle.
            Assert.Equal("BeginningTransition", game.LevelState);
            game.WaitUntil(() => game.LevelState == "Idle", 5);
            // The intro flag is cleared after one showing.
            Assert.False(game.Do(() => Core.doChallengeIntro));

            // This run does not go through Play, so the cleared flag stays cleared and the run
            // opens with the transition rather than the intro.
            game.ToMainMenu();
            game.Do(() => F.SetField(game.Flow, "CurrentMainMenuSelection", EMainMenuSelections.Start));
            game.Tap(F.A);
            game.WaitUntil(() => game.LevelState != null);
            Assert.Equal("BeginningTransition", game.LevelState);
        }

        [Fact]
        public void HoldingADivesAndReleasingGlides()
        {
            LevelFlow lf = Play();
            float x = lf.cloud.Position.X + 1000;
            Func<float> fall = () =>
            {
                // Every sample starts from the same spot, 600 above ground, moving right at 300
                // with no vertical speed. GravityPressed is reset to plain gravity so the earlier
                // hold does not carry over. The vertical speed is read after 15 frames.
                game.Do(() => { Place(lf, x, 600, new Vector3(300, 0, 0)); lf.cloud.GravityPressed = GameParams.Active.Gravity; });
                game.Frames(15);
                return game.Do(() => lf.cloud.Velocity.Y);
            };
            float gliding = fall();
            game.Press(F.A);
            float diving = fall();
            // While A is held the game raises GravityPressed above plain gravity.
            Assert.True(game.Do(() => lf.cloud.GravityPressed > GameParams.Active.Gravity));
            // The dive must fall more than 50 faster than the glide; the message shows both
            // speeds.
            Assert.True(diving < gliding - 50, diving + " vs " + gliding);
        }

        [Fact]
        public void SmashingIntoAnUpslopeCostsLifeRumblesAndLosesTheAngels()
        {
            LevelFlow lf = Play();
            game.Do(() =>
            {
                // An upslope, with tangent Y above 0.5, at least 1000 ahead.
                float x = FindX(lf, lf.cloud.Position.X + 1000, t => t.Y > 0.5f);
                PointTangent g = Ground(lf, x);
                // An angel is switched on so that losing it can be seen.
                Angels(lf)[0].ActivateAngel(lf.cloud.Position);
                lf.cloud.life = 50;
                lf.cloud.Position = new Vector3(x, g.P.Y + 4, 0);
                // (T.Y, -T.X) is the tangent turned a quarter clockwise. For a tangent pointing
                // right up the slope it points down into the ground, so the cloud hits the slope
                // head-on at 600.
                lf.cloud.Velocity = 600 * new Vector3(g.T.Y, -g.T.X, 0);
            });
            // A drop from 50 to under 45 is more than the drain alone, so it comes from the smash.
            game.WaitUntil(() => lf.cloud.life < 45, 5);
            game.Do(() =>
            {
                Assert.Equal(0.5f, lf.cloud.MaxSpeedMultiplier);
                Assert.False(Core.RumbleTimer.IsDone);
                Assert.All(Angels(lf), a => Assert.False(a.isActive));
            });
        }

        [Fact]
        public void CrossingTheCloudTouchLineAddsLifeAndWakesAnAngelThatFetchesAPerson()
        {
            LevelFlow lf = Play();
            int eaten = 0;
            game.Do(() =>
            {
                // A person at least 600 ahead gives the angel someone to fetch.
                PickUp person = Ahead(lf, "PickUp1", 600);
                Place(lf, person.Position.X - 400, 300, new Vector3(200, 300, 0));
                lf.cloud.life = 50;
                // The touch line sits 2 above a cloud rising at 300, so the cloud crosses it
                // within the next frames.
                lf.cloudTouchYPos = lf.cloud.Position.Y + 2;
                eaten = Core.userData.savegameData.totalPeopleEaten;
            });
            game.WaitUntil(() => Angels(lf)[0].isActive, 5);
            // Crossing adds life: starting from 50, it must be above 53.
            Assert.True(game.Do(() => lf.cloud.life > 53));
            // Only one angel wakes.
            Assert.False(game.Do(() => Angels(lf)[1].isActive));

            // Kept aloft while the angel flies in and goes out for someone ahead.
            game.WaitUntil(() =>
            {
                // Vertical speed is pushed back up whenever it drops under 100.
                if (lf.cloud.Velocity.Y < 100)
                    lf.cloud.Velocity = new Vector3(150, 300, 0);
                return Core.userData.savegameData.totalPeopleEaten > eaten;
            }, 6);
        }

        [Fact]
        public void TimeInTheAirFillsTheAirMeterAndAddsLife()
        {
            LevelFlow lf = Play();
            float life = 0;
            // Life is read right after placing, so the check below compares against the life at
            // the start of the air time.
            game.Do(() => { Place(lf, lf.cloud.Position.X + 1000, 400, new Vector3(200, 200, 0)); life = lf.cloud.life; F.SetField(lf, "isOverCloudTouchLine", true); });
            game.WaitUntil(() =>
            {
                if (lf.cloud.Velocity.Y < 100)
                    lf.cloud.Velocity = new Vector3(200, 200, 0);
                return F.Field<int>(lf.airTimerBonus, "FillsInThisAir") == 1;
            }, 3);
            // One second of drain is 5; the fill gave back 2.
            Assert.InRange(game.Do(() => lf.cloud.life), life - 3.6f, life - 2.4f);
        }

        [Fact]
        public void EatingAPersonAddsLifeAndCountsThem()
        {
            LevelFlow lf = Play();
            PickUp person = null;
            int eaten = 0;
            game.Do(() =>
            {
                person = Ahead(lf, "PickUp1");
                lf.cloud.life = 50;
                eaten = Core.userData.savegameData.totalPeopleEaten;
                // The cloud starts 5 behind the person at the same height, moving right, so
                // contact comes within a frame or two.
                lf.cloud.Position = person.Position + new Vector3(-5, 0, 0);
                lf.cloud.Velocity = new Vector3(200, 0, 0);
            });
            game.WaitUntil(() => person.isGettingCollected, 5);
            game.Do(() =>
            {
                // Life gains the person's life value, less up to 1 of drain over the frames it
                // took.
                Assert.InRange(lf.cloud.life, 50 + person.life - 1, 50 + person.life);
                Assert.Equal(eaten + 1, Core.userData.savegameData.totalPeopleEaten);
            });
        }

        [Fact]
        public void EachPowerUpTakesItsEffect()
        {
            LevelFlow lf = Play();
            // take moves the cloud onto the next power-up of that key ahead and keeps it moving
            // slowly right.
            Action<string> take = key => game.Do(() =>
            {
                PickUp pu = Ahead(lf, key);
                lf.cloud.Position = pu.Position;
                lf.cloud.Velocity = new Vector3(100, 0, 0);
            });

            take("SpeedBoostPowerUp");
            game.WaitUntil(() => !lf.speedBoostPowerUp.IsDone, 5);
            // Speed must reach the ground minimum times the boost multiplier, allowing 1 for
            // rounding.
            Assert.True(game.Do(() => lf.cloud.Velocity.Length() >= GameParams.Active.GroundMinSpeed * GameParams.Active.PowerUpSpeedBoostMultiplier - 1));

            take("TornadoPowerUp");
            game.WaitUntil(() => lf.isTornadoTown, 5);
            // The tornado pulls in a person straight below at any height.
            PickUp person = game.Do(() => Ahead(lf, "PickUp1"));
            game.Do(() => { lf.cloud.Position = person.Position + new Vector3(0, 300, 0); lf.cloud.Velocity = new Vector3(10, 0, 0); });
            game.WaitUntil(() => person.isGettingCollected, 5);

            // A is held before stick-to-ground is taken; the cloud must still stay on the ground.
            game.Press(F.A);
            take("StickToGroundPowerUp");
            game.WaitUntil(() => lf.isStuckToGround, 5);
            // Taking stick-to-ground ends the tornado.
            Assert.False(game.Do(() => lf.isTornadoTown));
            game.Frames(10);
            Assert.False(game.Do(() => lf.cloud.IsInAir));
        }

        [Fact]
        public void ScriptedTutorialShowsTheReleasePowerUpAndOilScreens()
        {
            LevelFlow lf = Play(scripted: true);
            // Marking the intro done skips the dive tutorial's pages.
            game.Do(() => F.SetField(lf, "isIntroTutorialComplete", true));
            game.Press(F.A);
            // Armed while the cloud has no hill point yet: the release tutorial waits for one.
            game.Do(() =>
            {
                object level = F.Field<object>(lf, "level");
                PointTangent? point = F.Field<PointTangent?>(level, "currentPointAlongHill");
                bool armed = F.Field<bool>(lf, "doReleaseTutorial");
                F.SetField(lf, "doReleaseTutorial", true);
                F.SetField(level, "currentPointAlongHill", null);
                try { Assert.False(lf.Idle_TO_ReleaseTutorial()); }
                finally
                {
                    // The saved values are put back in finally, whatever the assertion does.
                    F.SetField(level, "currentPointAlongHill", point);
                    F.SetField(lf, "doReleaseTutorial", armed);
                }
            });
            // An upslope at least 500 ahead, with the cloud 8 above it and rising, for the release
            // tutorial to start.
            game.Do(() => Place(lf, FindX(lf, lf.cloud.Position.X + 500, t => t.Y > 0.3f), 8, new Vector3(200, 200, 0)));
            game.WaitUntil(() => game.LevelState == "ReleaseTutorial", 5);
            game.Release(F.A);

            // Each pair is a power-up to take and the tutorial screen it brings: the speed boost
            // first, then the oil slick.
            foreach (string[] step in new[] { new[] { "SpeedBoostPowerUp", "PowerupTutorial" }, new[] { "StickToGroundPowerUp", "OilSlickTutorial" } })
            {
                Ready(lf);
                game.Press(F.A);
                // The cloud may fly into a power-up of its own on the way: then that one counts.
                game.WaitUntil(() => game.LevelState == "Idle" || game.LevelState == step[1], 5);
                game.Do(() => { if (game.LevelState == "Idle") lf.cloud.Position = Ahead(lf, step[0]).Position; });
                game.WaitUntil(() => game.LevelState == step[1], 5);
                game.Release(F.A);
            }
            // After the oil screen the oil tutorial counts as done.
            Assert.True(game.Do(() => Core.isOilTutorialTurnedOff));
            Ready(lf);
            game.Press(F.A);
            // The last screen is closed with A held, and play goes back to Idle.
            game.WaitUntil(() => game.LevelState == "Idle", 5);
        }

        [Fact]
        public void HintPromptsFollowTheSlopeWhenTutorialHelpIsOn()
        {
            LevelFlow lf = Play(help: true);
            // The hint state is read through the name of its value.
            Func<string> hint = () => F.Field<object>(lf, "tutorialState").ToString();
            // A challenge toast holds the prompts back: no challenge is active while this runs.
            List<int> active = game.Do(() => F.Field<List<int>>(Core.challengeManager, "ActiveChallengeIndices"));
            // A copy of the active set, so the live list can be refilled in finally.
            List<int> set = new List<int>(active);
            try
            {
                game.Do(() => active.Clear());
                game.WaitUntil(() => !Core.challengeManager.IsToastInProgress(), 5);
                // Press wants the ground ahead to go down as well: another downslope until it does.
                game.WaitUntil(() =>
                {
                    if (hint() == "Press")
                        return true;
                    // The cloud is set down, stopped, on a downslope (tangent Y under -0.3) at
                    // least 300 on, until the prompt shows Press.
                    Place(lf, FindX(lf, lf.cloud.Position.X + 300, t => t.Y < -0.3f), 8, Vector3.Zero);
                    return false;
                }, 5);
                // An upslope at least 100 on brings the Release prompt.
                game.Do(() => Place(lf, FindX(lf, lf.cloud.Position.X + 100, t => t.Y > 0.3f), 8, Vector3.Zero));
                game.WaitUntil(() => hint() == "Release", 5);

                // Turning tutorial help off hides the prompt.
                game.Do(() => Core.isTutorialTurnedOff = true);
                game.WaitUntil(() => hint() == "Hidden", 5);
            }
            finally
            {
                game.Do(() => active.AddRange(set));
            }
        }

        [Fact]
        public void TheMonologueTalksInItsBubbleAndSaysItsTurnedOffLinesWhenSilenced()
        {
            LevelFlow lf = Play();
            // A null display string is read as empty.
            Func<string> said = () => F.Field<string>(Core.monologue, "DisplayString") ?? "";
            // Life is held at 80 while waiting, so the run goes on until the bubble shows more
            // than three characters.
            game.WaitUntil(() => { lf.cloud.life = 80; return said().Length > 3; }, 5);
            // The shown text must be the start of the current normal line.
            Assert.StartsWith(said(), game.Do(() => F.Field<string>(Core.monologue, "CurrentStringNormal")));

            game.Do(() => Core.isMonologueSilenced = true);
            // The test expects the silenced lines to begin with "Fine".
            game.WaitUntil(() => { lf.cloud.life = 80; return said().StartsWith("Fine"); }, 8);
        }

        [Fact]
        public void MileAnnouncementsTheNewRecordBubbleAndTheBestAndLastMarkers()
        {
            game.ToMainMenu();
            // Two scores are added first, so the run has best and last markers to show.
            game.Do(() => { Core.userData.AddScore(2600); Core.userData.AddScore(2400); });
            LevelFlow lf = Play();
            game.Do(() =>
            {
                Assert.Contains("bestmarker", lf.mileMarkers.Values);
                Assert.Contains("deathmarker", lf.mileMarkers.Values);
                int record = F.Field<int>(lf, "newRecordDistance");
                // The cloud is set 50 past the record distance, measured from its current x, so
                // the run passes the record.
                Place(lf, record + lf.cloud.Position.X + 50, 100, new Vector3(200, 100, 0));
            });
            // A challenge toast the jump completes holds announcements back until it is gone.
            game.WaitUntil(() => F.Field<bool>(lf, "isAnnouncingNewRecord"), 10);

            // Ending the announcement timer early clears the record bubble before the mile jump.
            game.Do(() => F.Field<GameTimer>(lf, "announcementTimer").Remaining = 0);
            game.Frames(2);
            // The cloud moves on a long way, to where the test expects the 100-mile announcement.
            game.Do(() => Place(lf, 10100 + lf.cloud.Position.X, 100, new Vector3(200, 100, 0)));
            game.WaitUntil(() => F.Field<string>(lf, "mileString") == "100 MILES!", 10);
            // The mile announcement replaces the record bubble.
            Assert.False(game.Do(() => F.Field<bool>(lf, "isAnnouncingNewRecord")));
        }

        [Fact]
        public void PauseOnStartOrLostFocusResumesShowsChallengesPlaysAgainAndLeavesForTheMainMenu()
        {
            LevelFlow lf = Play();
            // A tornado's wind loop plays at 0.3 of the effects volume, halved while paused.
            game.Do(() =>
            {
                SoundManager.soundSettingsVolume = 1;
                SoundManager.PlayLoopingSound("Audio\\WindLoop");
                SoundManager.SetLoopingSoundInstanceVolume("Audio\\WindLoop", 0.3f);
            });
            game.Tap(F.Start);
            Assert.Equal("Pause", game.LevelState);
            // Pausing halves the loop to 0.15; the values are compared to 3 decimal places.
            Assert.Equal(0.15f, game.Do(() => F.LoopVolume("soundLoopingInstances", "Audio\\WindLoop")), 3);
            game.WaitUntil(() => F.Field<UIButton>(lf, "resumeButton").transitionTimer.IsDone);
            // Resume is made the starting selection, so the flicks below are counted from it.
            game.Do(() => F.SetField(lf, "CurrentPauseMenuSelection", EPauseScreenSelections.Resume));

            // One flick down, then A, opens the challenges panel; B closes it again.
            game.Flick(0, -1);
            game.Tap(F.A);
            Assert.True(game.Do(() => F.Field<bool>(lf, "isPauseChallengeDisplaying")));
            game.WaitUntil(() => F.Field<UIButton>(lf, "pauseChallengesBackButton").transitionTimer.IsDone);
            game.Tap(F.B);
            game.WaitUntil(() => F.Field<UIButton>(lf, "resumeButton").transitionTimer.IsDone);
            // One flick up from the challenges entry goes back to Resume, and A returns to Idle at
            // full loop volume.
            game.Flick(0, 1);
            game.Tap(F.A);
            Assert.Equal("Idle", game.LevelState);
            Assert.Equal(0.3f, game.Do(() => F.LoopVolume("soundLoopingInstances", "Audio\\WindLoop")), 3);

            // The window losing focus pauses as Start does. Effects at 0 then, and raised before
            // B resumes: the wind is heard again.
            game.Do(() => { SoundManager.soundSettingsVolume = 0; Focus(game.Game, false); });
            game.WaitUntil(() => game.LevelState == "Pause", 5);
            game.Do(() => { SoundManager.soundSettingsVolume = 1; Focus(game.Game, true); });
            // While still paused, the loop is at 0 even though the effects volume has been raised.
            Assert.Equal(0f, game.Do(() => F.LoopVolume("soundLoopingInstances", "Audio\\WindLoop")));
            game.Tap(F.B);
            Assert.Equal("Idle", game.LevelState);
            // Resuming with B plays the loop at 0.3 again.
            Assert.Equal(0.3f, game.Do(() => F.LoopVolume("soundLoopingInstances", "Audio\\WindLoop")), 3);
            game.Tap(F.Start);
            game.WaitUntil(() => F.Field<UIButton>(lf, "resumeButton").transitionTimer.IsDone);
            // Two flicks up, then A, start a new run with its own LevelFlow.
            game.Flick(0, 1);
            game.Flick(0, 1);
            game.Tap(F.A);
            game.WaitUntil(() => game.LevelState == "Idle" && game.Level != lf, 5);

            lf = game.Level;
            game.Tap(F.Start);
            game.WaitUntil(() => F.Field<UIButton>(lf, "resumeButton").transitionTimer.IsDone);
            game.Do(() => F.SetField(lf, "CurrentPauseMenuSelection", EPauseScreenSelections.Resume));
            // From Resume, one flick up and then A leave for the main menu.
            game.Flick(0, 1);
            game.Tap(F.A);
            game.WaitUntil(() => game.GameState == "MainMenu", 5);
        }

        [Fact]
        public void DeathDropsThenResultsThenTheScoreScreenWhosePlayAgainAndMainMenuWork()
        {
            LevelFlow lf = Play();
            int distance = 0;
            // Start in the frame the run ends: only the first of the two edges is taken.
            game.Do(() => { F.SetField(lf, "isPaused", true); lf.IsGameOver = true; });
            game.Frames(1);
            // Paused and game over are set in the same frame, and the pause is taken, so the death
            // sequence has not started.
            Assert.Equal("Pause", game.LevelState);
            // Game over is cleared before B resumes, so the run carries on at Idle.
            game.Do(() => lf.IsGameOver = false);
            game.Tap(F.B);
            Assert.Equal("Idle", game.LevelState);
            // The cloud is set down at x 1254 and its life zeroed; the score screen must then show
            // a distance between 1234 and 1260.
            game.Do(() => { Place(lf, 1254, 60, new Vector3(200, 0, 0)); lf.cloud.life = 0; });
            game.WaitUntil(() => game.LevelState == "DeathSequence", 5);
            PastResults();
            Assert.Equal("ScoreScreen", game.LevelState);
            game.Do(() =>
            {
                distance = lf.distance;
                Assert.InRange(distance, 1234, 1260);
                // The run's distance is added to the top scores.
                Assert.Contains(distance, Core.userData.savegameData.topScores);
            });

            game.WaitUntil(() => F.Field<UIButton>(lf, "restartButton").transitionTimer.IsDone);
            // A on the score screen's restart button plays again with a new LevelFlow.
            game.Tap(F.A);
            game.WaitUntil(() => game.LevelState == "Idle" && game.Level != lf, 5);

            lf = game.Level;
            game.Do(() => lf.cloud.life = 0);
            PastResults();
            game.WaitUntil(() => F.Field<UIButton>(lf, "restartButton").transitionTimer.IsDone);
            // One flick down from restart, then A, leave for the main menu.
            game.Flick(0, -1);
            game.Tap(F.A);
            game.WaitUntil(() => game.GameState == "MainMenu", 5);
        }

        [Fact]
        public void FirstPlayDeathShowsTheDeathTutorialThenTheScoreScreenAndEndsTheScriptedTutorial()
        {
            LevelFlow lf = Play(scripted: true);
            // Skipping the intro and the release tutorial gets the run to Idle quickly.
            game.Do(() => { F.SetField(lf, "isIntroTutorialComplete", true); F.SetField(lf, "doReleaseTutorial", false); });
            game.Press(F.A);
            game.WaitUntil(() => game.LevelState == "Idle", 5);
            game.Release(F.A);
            game.Do(() => lf.cloud.life = 0);
            game.WaitUntil(() => game.LevelState == "DeathTutorial", 5);
            Ready(lf);
            game.Tap(F.A);
            Assert.Equal("ScoreScreen", game.LevelState);
            // Closing the death tutorial turns the scripted tutorial off for later runs.
            Assert.True(game.Do(() => Core.isScriptedTutorialTurnedOff));
        }

        // ---- rules ----

        [Fact]
        public void ContactSnapsToTheSlopeASteepFallBouncesAndAFastHitSmashes()
        {
            LevelFlow lf = Play();
            float x = 0;
            // Gliding onto flat ground: snapped onto it and moved along it.
            game.Do(() => { x = FindX(lf, lf.cloud.Position.X + 800, t => Math.Abs(t.Y) < 0.05f); Place(lf, x, 5, new Vector3(200, -20, 0)); lf.cloud.life = 50; });
            game.Frames(2);
            game.Do(() =>
            {
                Assert.False(lf.cloud.IsInAir);
                // After two frames the cloud sits on the ground, at most GroundEpsilon above it.
                Assert.InRange(lf.cloud.Position.Y - Ground(lf, lf.cloud.Position.X).P.Y, 0, GameParams.Active.GroundEpsilon);
            });

            // Falling straight down below smash speed: bounced back up.
            game.Do(() => Place(lf, x, 5, new Vector3(0, -300, 0)));
            game.Frames(1);
            // The bounce sends it upward again, and its life stays above 49, so no smash cost was
            // taken.
            Assert.True(game.Do(() => lf.cloud.Velocity.Y > 0));
            Assert.True(game.Do(() => lf.cloud.life > 49));

            // The same fall faster than SmashSpeed: a smash.
            game.Do(() => Place(lf, x, 5, new Vector3(0, -700, 0)));
            game.WaitUntil(() => lf.cloud.life < 45, 5);
        }

        [Fact]
        public void LifeDrainsEachSecondAndTheRunEndsAtZeroOrPastTheLastHill()
        {
            LevelFlow lf = Play();
            // A tail shorter than the gap to its newest point: every point goes, and play goes on.
            game.Do(() =>
            {
                // Update is called directly once, with a 16 ms frame and the multiplier at 0. The
                // multiplier is restored in finally even if Update throws.
                float multiplier = GameParams.Active.TailLengthMultiplierX;
                GameParams.Active.TailLengthMultiplierX = 0;
                try { lf.cloud.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16))); }
                finally { GameParams.Active.TailLengthMultiplierX = multiplier; }
            });
            // The cloud is 2000 above ground and rising, so in the 30 frames below only the drain
            // changes its life.
            game.Do(() => { Place(lf, lf.cloud.Position.X + 500, 2000, new Vector3(200, 300, 0)); lf.cloud.life = 50; F.SetField(lf, "isOverCloudTouchLine", true); });
            game.Frames(30);
            Assert.InRange(game.Do(() => lf.cloud.life), 46, 49.9f);
            Assert.False(game.Do(() => lf.IsGameOver));

            // The cloud is moved 10 past the progression's last x; the run ends there and its life
            // goes to 0.
            game.Do(() => lf.cloud.Position = new Vector3(F.Field<float>(F.Field<object>(lf, "progression"), "lastXPos") + 10, 0, 0));
            game.WaitUntil(() => lf.IsGameOver, 5);
            Assert.Equal(0f, game.Do(() => lf.cloud.life));
        }

        [Fact]
        public void APickUpIsTakenOnlyWithinReachAndOnlyOnce()
        {
            LevelFlow lf = Play();
            PickUp person = null;
            int eaten = 0;
            game.Do(() =>
            {
                person = Ahead(lf, "PickUp1");
                eaten = Core.userData.savegameData.totalPeopleEaten;
                // The cloud is straight above the person at pickUpDistance + 20, just out of
                // reach.
                lf.cloud.Position = person.Position + new Vector3(0, person.pickUpDistance + 20, 0);
            });
            game.Frames(2);
            Assert.False(game.Do(() => person.isGettingCollected));

            game.Do(() => lf.cloud.life = 50);
            // Twelve frames pinned onto the person and moving slowly, yet only one eat may count.
            for (int i = 0; i < 12; i++)
                game.Do(() => { lf.cloud.Position = person.Position; lf.cloud.Velocity = Vector3.UnitX; });
            // Twelve frames of drain take 1 off again.
            Assert.InRange(game.Do(() => lf.cloud.life), 49.5f + person.life - 1, 50.5f + person.life - 1);
            // Only one person is added to the total.
            Assert.Equal(eaten + 1, game.Do(() => Core.userData.savegameData.totalPeopleEaten));
        }

        [Fact]
        public void EachPowerUpEndsWhenItsTimerRunsOut()
        {
            LevelFlow lf = Play();
            // A is held from here on while the three power-ups are taken.
            game.Press(F.A);
            game.Do(() => Place(lf, lf.cloud.Position.X + 600, 8, new Vector3(200, 0, 0)));
            foreach (string key in new[] { "SpeedBoostPowerUp", "StickToGroundPowerUp", "TornadoPowerUp" })
                game.Do(() => lf.OnPickUp(Ahead(lf, key, 0)));
            game.Frames(30);
            game.Do(() =>
            {
                // All three effects run together.
                Assert.True(lf.isTornadoTown && lf.isStuckToGround && !lf.speedBoostPowerUp.IsDone);
                // One unit is left on each timer, so all of them run out within the next two
                // frames.
                lf.speedBoostPowerUp.Remaining = 1;
                lf.timerTornadoPowerUp.Remaining = 1;
                lf.timerStickToGroundPowerUp.Remaining = 1;
            });
            game.Frames(2);
            Assert.False(game.Do(() => lf.isTornadoTown || lf.isStuckToGround || !lf.speedBoostPowerUp.IsDone));
        }

        [Fact]
        public void AddScoreKeepsTheBestScoresHighestFirstWithoutRepeats()
        {
            // A fresh ApplicationData, separate from the running game's save data.
            ApplicationData data = new ApplicationData();
            int max = game.Do(() => GameParams.Active.MaxScoreScreen);
            // Adds max + 2 rising scores, 100 up to (max + 2) × 100, then 500 again, which is
            // already listed.
            for (int i = 1; i <= max + 2; i++)
                data.AddScore(i * 100);
            data.AddScore(500);
            // Keeps the top max scores, highest first. The two lowest, 100 and 200, drop out, and
            // 500 is not listed twice. For example, with max 5 the list is 700, 600, 500, 400,
            // 300.
            Assert.Equal(Enumerable.Range(3, max).Reverse().Select(i => i * 100), data.savegameData.topScores);
        }
    }
}
