/*
 * Tracks a rotating set of up to three challenges drawn from a fixed catalogue, counts progress
 * toward each one's current target, and draws that progress on several screens. FromTemplate
 * builds the catalogue of descriptions and three-level target lists, and Initialize must then be
 * called on the result to load textures, size the per-type lists and pick the first active set.
 * During play, IncrimentChallenge and ClearProgressOnSpecificType feed in progress. A completion
 * appends a history record and queues a toast for UpdateToasts and DrawChallengeToast.
 * UpdateResults and UpdateResultsOutro animate the shown counts and bars over FillBarTimer, and
 * DrawCurrentChallenges reads those values; every per-type list is indexed by the integer value of
 * ChallengeTypes.
 */
namespace Rainbow
{
    using Firewood;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using global::RainbowDataModel;
    using System;
    using System.Collections.Generic;

    public partial class ChallengeManager : GameObject, ITemplated<ChallengeManager, ChallengeTemplate>, Firewood.ICloneable
    {
        /// <summary>
        /// One list of targets per challenge type, in the order FromTemplate adds them; each inner
        /// list holds the level one, two and three targets, and AllChallengeCurrentTarget picks
        /// which one applies.
        /// </summary>
        private List<List<int>> AllChallengeTargets;
        /// <summary>
        /// Raw progress toward the current target this round, per type. IncrimentChallenge adds to
        /// it only for active, unfinished types, SetCurrentProgressToMaxProgress can raise it, and
        /// ClearProgressOnSpecificType and ClearCurrentProgress put it back to zero.
        /// </summary>
        private List<float> AllChallengeCurrentProgress;
        /// <summary>
        /// Whole-number progress shown in the "n/target" text; the results animations move it
        /// toward AllChallengeCurrentProgress over time instead of copying it at once.
        /// </summary>
        private List<int> AllChallengeCurrentProgressForDisplay;
        /// <summary>
        /// Best progress reached this round before ClearProgressOnSpecificType zeroed a type, so a
        /// mid-round reset does not lose the best value shown on the pause menu or restored by
        /// SetCurrentProgressToMaxProgress.
        /// </summary>
        private List<float> AllChallengesMaxProgressThisRound;
        /// <summary>
        /// Index into each type's target list: 0 to 2 name the level being worked on, and reaching
        /// the list's length (3 for the lists FromTemplate builds) marks the type finally complete.
        /// This list is saved across sessions.
        /// </summary>
        private List<int> AllChallengeCurrentTarget;
        /// <summary>
        /// True once a type has passed every target level; such types are never picked into the
        /// active set.
        /// </summary>
        private List<bool> AllChallengeFinalComplete;
        /// <summary>
        /// Descriptions as the template gives them, where each 'X' character is a placeholder for
        /// the target number.
        /// </summary>
        private List<string> AllChallengeDescriptions;
        /// <summary>
        /// Descriptions with the placeholder filled in for the types picked by
        /// GetNewActiveChallengeSet; entries of other types keep whatever text they last held.
        /// </summary>
        private List<string> AllChallengeDescriptionsActive;
        /// <summary>
        /// Indexed by challenge type, not by active slot: true once the type's current target was
        /// met in this active set. IncrimentChallenge stops counting a type once this is set, and
        /// GetNewActiveChallengeSet clears it.
        /// </summary>
        private List<bool> ActiveChallengeComplete;
        /// <summary>
        /// Queue of active slot positions (0 to 2) whose completion toast is pending or showing; a
        /// finished toast's entry is set to -1 rather than removed.
        /// </summary>
        private List<int> ActiveChallengeJustCompletedForToast;
        /// <summary>
        /// True for a type whose target was met in the current round, so result screens first
        /// animate its bar up and show the check mark only once FillBarTimer is done;
        /// UpdateResultsOutro clears it.
        /// </summary>
        private List<bool> ActiveChallengeCompleteThisRound;
        /// <summary>
        /// Challenge type values of the active set, at most three, in slot order; a type's position
        /// here is the slot used for its row, number badge, toast timer and toast image.
        /// </summary>
        private List<int> ActiveChallengeIndices;
        /// <summary>
        /// Fraction of the 640-pixel fill bar to draw per type in DrawCurrentChallenges, written
        /// only by the results animations and ClearCurrentProgress.
        /// </summary>
        private List<float> ActiveChallengeFillBarWidthMultipliers;
        /// <summary>
        /// Completion history kept as three parallel lists appended together in IncrimentChallenge:
        /// the filled-in description, the date text and the star level index. They stay oldest
        /// first; DrawCompletedChallenges shows them newest first.
        /// </summary>
        private List<string> AllCompletedChallengesDescriptionsForSaveData;
        private List<string> AllCompletedChallengeDatesForSaveData;
        private List<int> AllCompletedChallengeStarLevelsForSaveData;
        /// <summary>
        /// One timer per active slot, driving the toast shown after the challenge in that slot
        /// completes.
        /// </summary>
        private List<GameTimer> ToastTimers;
        /// <summary>
        /// Drives the bar animations in UpdateResults and UpdateResultsOutro; both only use
        /// Remaining as a fraction of Duration.
        /// </summary>
        public GameTimer FillBarTimer;
        public bool isReadyForResultsUpdate;
        /// <summary>
        /// Texture quads loaded in Initialize; every draw below uses a quad's Scale as its width
        /// and height in pixels.
        /// </summary>
        private TextureQuad ChallengeBubble;
        private TextureQuad ChallengeBubbleText_Challenges;
        /// <summary>
        /// Toast images for slots one to three; DrawChallengeToast pairs each with the toast timer
        /// of the same slot.
        /// </summary>
        private TextureQuad ChallengeToast1;
        private TextureQuad ChallengeToast2;
        private TextureQuad ChallengeToast3;
        /// <summary>
        /// Badge images numbering the three rows of the active set.
        /// </summary>
        private TextureQuad ChallengeNumber1;
        private TextureQuad ChallengeNumber2;
        private TextureQuad ChallengeNumber3;
        private TextureQuad ChallengeFillBar;
        private TextureQuad ChallengeFillBarBackground;
        private TextureQuad ChallengeFillBarEmptyMiddle;
        private TextureQuad ChallengeCheckMark;
        /// <summary>
        /// Star images for target levels one to three, chosen from a level index of 0 to 2.
        /// </summary>
        private TextureQuad ChallengeStarLevel1;
        private TextureQuad ChallengeStarLevel2;
        private TextureQuad ChallengeStarLevel3;
        public static PersistentPrototypeFactory<ChallengeManager, ChallengeTemplate> factory = new PersistentPrototypeFactory<ChallengeManager, ChallengeTemplate>();
        /// <summary>
        /// Template key copied by FromTemplate and returned by Key.
        /// </summary>
        private string key;

        /// <summary>
        /// Must run after FromTemplate, because its last step, GetNewActiveChallengeSet, reads the
        /// descriptions and targets that FromTemplate fills in; the timers are created first
        /// because that step also clears every toast timer.
        /// </summary>
        public void Initialize()
        {
            this.FillBarTimer = new GameTimer();
            // The animations only use the ratio Remaining / Duration, so changing this changes
            // only how long the bars take to fill or drain.
            this.FillBarTimer.Duration = 1250;
            this.ToastTimers = new List<GameTimer>();
            // Three toast timers, one per possible active slot, since
            // FindIndexOfActiveChallengeType returns a position in a set of at most three.
            for (int o = 0; o < 3; o++)
            {
                GameTimer toastTimer = new GameTimer();
                // Because UpdateToasts plays queued toasts one at a time, two challenges completed
                // together take about twice this long to clear.
                toastTimer.Duration = 2500;
                this.ToastTimers.Add(toastTimer);
            }
            this.ChallengeBubble = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenBubble"));
            this.ChallengeBubble.FixedScaleDelta = 1f;
            this.ChallengeBubbleText_Challenges = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ScreenChallenges"));
            this.ChallengeBubbleText_Challenges.FixedScaleDelta = 1f;
            this.ChallengeToast1 = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeToast1"));
            this.ChallengeToast1.FixedScaleDelta = 1f;
            this.ChallengeToast2 = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeToast2"));
            this.ChallengeToast2.FixedScaleDelta = 1f;
            this.ChallengeToast3 = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeToast3"));
            this.ChallengeToast3.FixedScaleDelta = 1f;
            this.ChallengeNumber1 = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeNumber1"));
            this.ChallengeNumber1.FixedScaleDelta = 1f;
            this.ChallengeNumber2 = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeNumber2"));
            this.ChallengeNumber2.FixedScaleDelta = 1f;
            this.ChallengeNumber3 = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeNumber3"));
            this.ChallengeNumber3.FixedScaleDelta = 1f;
            this.ChallengeStarLevel1 = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeStar1"));
            this.ChallengeStarLevel1.FixedScaleDelta = 1f;
            this.ChallengeStarLevel2 = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeStar2"));
            this.ChallengeStarLevel2.FixedScaleDelta = 1f;
            this.ChallengeStarLevel3 = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeStar3"));
            this.ChallengeStarLevel3.FixedScaleDelta = 1f;
            // The fill bar's frame, inner gap and fill all come from the same region and differ
            // only in the colour and rectangle they are drawn with.
            this.ChallengeFillBar = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeFillBar"));
            this.ChallengeFillBar.FixedScaleDelta = 1f;
            this.ChallengeFillBarBackground = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeFillBar"));
            this.ChallengeFillBarBackground.FixedScaleDelta = 1f;
            this.ChallengeFillBarEmptyMiddle = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeFillBar"));
            this.ChallengeFillBarEmptyMiddle.FixedScaleDelta = 1f;
            this.ChallengeCheckMark = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("ChallengeCheckMark"));
            this.ChallengeCheckMark.FixedScaleDelta = 1f;
            // Per-round progress always starts at zero and is never read from the save, so an
            // unfinished count restarts whenever Initialize runs.
            this.AllChallengeCurrentProgress = new List<float>();
            this.AllChallengeCurrentProgressForDisplay = new List<int>();
            this.AllChallengesMaxProgressThisRound = new List<float>();
            // ChallengeTypes.Count sizes every per-type list; a Count larger than the number of
            // catalogue entries FromTemplate adds would let indexing by type run past the end of
            // the description and target lists.
            for (int i = 0; i < (int)ChallengeTypes.Count; i++)
            {
                this.AllChallengeCurrentProgress.Add(0f);
                this.AllChallengeCurrentProgressForDisplay.Add(0);
                this.AllChallengesMaxProgressThisRound.Add(0f);
            }
            // With saved data, the save's own list objects are taken over, not copied, so this
            // manager and savegameData share them; they must hold one entry per ChallengeTypes
            // value, as the fresh branch builds them.
            if (Core.userData.savegameData.challengeDataSaved)
            {
                this.AllChallengeCurrentTarget = Core.userData.savegameData.allChallengeCurrentTargets;
                this.AllChallengeFinalComplete = Core.userData.savegameData.allChallengeFinalComplete;
                this.AllCompletedChallengesDescriptionsForSaveData = Core.userData.savegameData.allCompletedChallengesDescriptionsForSaveData;
                this.AllCompletedChallengeDatesForSaveData = Core.userData.savegameData.allCompletedChallengeDatesForSaveData;
                this.AllCompletedChallengeStarLevelsForSaveData = Core.userData.savegameData.allCompletedChallengeStarLevelsForSaveData;
            }
            else
            {
                // Without a save every type starts at level one (index 0) and none is finally
                // complete, with an empty history.
                this.AllChallengeCurrentTarget = new List<int>();
                for (int n = 0; n < (int)ChallengeTypes.Count; n++)
                {
                    this.AllChallengeCurrentTarget.Add(0);
                }
                this.AllChallengeFinalComplete = new List<bool>();
                for (int m = 0; m < (int)ChallengeTypes.Count; m++)
                {
                    this.AllChallengeFinalComplete.Add(false);
                }
                this.AllCompletedChallengesDescriptionsForSaveData = new List<string>();
                this.AllCompletedChallengeDatesForSaveData = new List<string>();
                this.AllCompletedChallengeStarLevelsForSaveData = new List<int>();
            }
            // These per-type flags and bar widths are created here and only reset later, so they
            // must exist before GetNewActiveChallengeSet clears them.
            this.ActiveChallengeComplete = new List<bool>();
            this.ActiveChallengeCompleteThisRound = new List<bool>();
            this.ActiveChallengeFillBarWidthMultipliers = new List<float>();
            for (int j = 0; j < (int)ChallengeTypes.Count; j++)
            {
                this.ActiveChallengeComplete.Add(false);
                this.ActiveChallengeCompleteThisRound.Add(false);
                this.ActiveChallengeFillBarWidthMultipliers.Add(0f);
            }
            // The active set is not part of the save, so each Initialize picks a fresh set at
            // random.
            this.ActiveChallengeIndices = new List<int>();
            this.ActiveChallengeJustCompletedForToast = new List<int>();
            this.GetNewActiveChallengeSet();
        }

        /// <summary>
        /// Advances only the first queued toast whose entry is not -1 and returns right away, so
        /// toasts completed together play one after another. When that timer is done its entry
        /// becomes -1, and the next queued toast starts advancing on a later call. Example: entries
        /// [1, 2]: timer 1 runs until done, entry 0 becomes -1, and only then does timer 2 advance.
        /// </summary>
        public void UpdateToasts(GameTime time)
        {
            for (int i = 0; i < this.ActiveChallengeJustCompletedForToast.Count; i++)
            {
                // -1 marks a finished toast; skipping those finds the oldest toast still pending.
                if (this.ActiveChallengeJustCompletedForToast[i] != -1)
                {
                    this.ToastTimers[this.ActiveChallengeJustCompletedForToast[i]].Update(time);
                    if (!this.ToastTimers[this.ActiveChallengeJustCompletedForToast[i]].IsDone)
                    {
                        return;
                    }
                    this.ActiveChallengeJustCompletedForToast[i] = -1;
                    return;
                }
            }
        }

        /// <summary>
        /// True while any queued toast is not yet marked -1, including those still waiting behind
        /// the one being advanced.
        /// </summary>
        public bool IsToastInProgress()
        {
            for (int i = 0; i < this.ActiveChallengeJustCompletedForToast.Count; i++)
            {
                if (this.ActiveChallengeJustCompletedForToast[i] != -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Restores each type's progress to its best value of the round, undoing resets made by
        /// ClearProgressOnSpecificType; a type whose current value is already higher is left alone.
        /// </summary>
        public void SetCurrentProgressToMaxProgress()
        {
            for (int i = 0; i < this.AllChallengeCurrentProgress.Count; i++)
            {
                if (this.AllChallengesMaxProgressThisRound[i] > this.AllChallengeCurrentProgress[i])
                {
                    this.AllChallengeCurrentProgress[i] = this.AllChallengesMaxProgressThisRound[i];
                }
            }
        }

        /// <summary>
        /// Grows each active bar and count from zero toward its final progress over FillBarTimer.
        /// fillFraction runs from 0 to 1 as Remaining falls: with Duration 1250 and Remaining 500
        /// it is 1 - 0.4 = 0.6.
        /// </summary>
        public void UpdateResults(GameTime time)
        {
            this.FillBarTimer.Update(time);
            float fillFraction = 1f - (((float)this.FillBarTimer.Remaining) / ((float)this.FillBarTimer.Duration));
            foreach (int i in this.ActiveChallengeIndices)
            {
                // A completed type has already advanced its target index, so the target just met
                // is one step back. Example: after level one is met the index is 1, so the bar
                // measures against entry 0.
                int target = this.ActiveChallengeComplete[i] ? this.AllChallengeTargets[i][this.AllChallengeCurrentTarget[i] - 1] : this.AllChallengeTargets[i][this.AllChallengeCurrentTarget[i]];
                // Completed in an earlier round of this set: shown full at once, with no
                // animation.
                if (this.ActiveChallengeComplete[i] && !this.ActiveChallengeCompleteThisRound[i])
                {
                    this.AllChallengeCurrentProgressForDisplay[i] = target;
                    this.ActiveChallengeFillBarWidthMultipliers[i] = 1f;
                }
                else if (!this.FillBarTimer.IsDone)
                {
                    if (this.AllChallengeCurrentProgressForDisplay[i] <= this.AllChallengeCurrentProgress[i])
                    {
                        // Example: progress 40, target 100 and fraction 0.5 give a shown count of
                        // 20 and a multiplier of 0.2, a 128-pixel fill. The int cast truncates, so
                        // the count can trail the bar slightly.
                        this.AllChallengeCurrentProgressForDisplay[i] = (int)(fillFraction * this.AllChallengeCurrentProgress[i]);
                        this.ActiveChallengeFillBarWidthMultipliers[i] = fillFraction * (this.AllChallengeCurrentProgress[i] / target);
                    }
                }
                else
                {
                    // Once the timer is done the exact final values are set, so truncation during
                    // the animation leaves no gap.
                    this.AllChallengeCurrentProgressForDisplay[i] = (int)this.AllChallengeCurrentProgress[i];
                    this.ActiveChallengeFillBarWidthMultipliers[i] = this.AllChallengeCurrentProgress[i] / target;
                }
            }
        }

        /// <summary>
        /// Drains the bars of unfinished active challenges back to zero as FillBarTimer runs, the
        /// reverse of UpdateResults. remainingFraction falls from 1 to 0: with Remaining 250 of
        /// Duration 1250 it is 0.2, so progress 30 shows as 6.
        /// </summary>
        public void UpdateResultsOutro(GameTime time)
        {
            this.FillBarTimer.Update(time);
            float remainingFraction = ((float)this.FillBarTimer.Remaining) / ((float)this.FillBarTimer.Duration);
            foreach (int i in this.ActiveChallengeIndices)
            {
                if (!this.ActiveChallengeComplete[i])
                {
                    // Only unfinished types reach this line, so their index still points at the
                    // target being worked on.
                    int target = this.AllChallengeTargets[i][this.AllChallengeCurrentTarget[i]];
                    if (!this.FillBarTimer.IsDone)
                    {
                        this.AllChallengeCurrentProgressForDisplay[i] = (int)(remainingFraction * this.AllChallengeCurrentProgress[i]);
                        this.ActiveChallengeFillBarWidthMultipliers[i] = remainingFraction * (this.AllChallengeCurrentProgress[i] / target);
                    }
                    else
                    {
                        // When the timer is done the bar is empty and the count reads 0.
                        this.AllChallengeCurrentProgressForDisplay[i] = 0;
                        this.ActiveChallengeFillBarWidthMultipliers[i] = 0f;
                    }
                }
                else
                {
                    // Finished challenges are not drained; clearing this makes UpdateResults and
                    // DrawCurrentChallenges treat the type as completed earlier, with a full bar
                    // and a check mark and no further animation.
                    this.ActiveChallengeCompleteThisRound[i] = false;
                }
            }
        }

        /// <summary>
        /// Replaces the active set with up to three distinct types that are not finally complete,
        /// chosen at random, after clearing all round progress and completion flags. Types that
        /// finished a level in the old set keep their advanced target index, so one picked again
        /// shows its next level.
        /// </summary>
        public void GetNewActiveChallengeSet()
        {
            this.ActiveChallengeIndices.Clear();
            this.ClearCurrentProgress();
            for (int i = 0; i < this.ActiveChallengeComplete.Count; i++)
            {
                this.ActiveChallengeComplete[i] = false;
                this.ActiveChallengeCompleteThisRound[i] = false;
            }
            int challengesToPick = 3;
            int openChallengeCount = 0;
            // Counts the types still open, which is the number of distinct candidates the pick
            // loop can find.
            foreach (bool isFinalComplete in this.AllChallengeFinalComplete)
            {
                if (!isFinalComplete)
                {
                    openChallengeCount++;
                }
            }
            // With fewer open types than slots the set shrinks, and with none it stays empty;
            // without this cap the loop below could never end.
            if (openChallengeCount < challengesToPick)
            {
                challengesToPick = openChallengeCount;
            }
            while (this.ActiveChallengeIndices.Count < challengesToPick)
            {
                // A drawn index that is finally complete or already picked is rejected and drawn
                // again; the cap above makes sure enough candidates exist.
                int challengeIndex = RandManager.rand.Next(this.AllChallengeFinalComplete.Count);
                if ((!this.AllChallengeFinalComplete[challengeIndex] && !this.ActiveChallengeIndices.Contains(challengeIndex)))
                {
                    this.ActiveChallengeIndices.Add(challengeIndex);
                    // Rebuilds the shown description by copying the template text and replacing
                    // every 'X' character with the current target number. Example: "Smash X" with
                    // a target of 12 becomes "Smash 12". Every uppercase X is replaced, not only a
                    // standalone one.
                    this.AllChallengeDescriptionsActive[challengeIndex] = "";
                    string str = this.AllChallengeDescriptions[challengeIndex];
                    for (int i = 0; i < str.Length; i++)
                    {
                        char ch = str[i];
                        if (ch != 'X')
                        {
                            this.AllChallengeDescriptionsActive[challengeIndex] = this.AllChallengeDescriptionsActive[challengeIndex] + ch;
                        }
                        else
                        {
                            this.AllChallengeDescriptionsActive[challengeIndex] = this.AllChallengeDescriptionsActive[challengeIndex] + this.AllChallengeTargets[challengeIndex][this.AllChallengeCurrentTarget[challengeIndex]];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets all per-round state: progress, shown counts, best values, round completion flags,
        /// bar widths and toasts. It leaves ActiveChallengeComplete and the saved targets alone;
        /// GetNewActiveChallengeSet clears the former itself.
        /// </summary>
        public void ClearCurrentProgress()
        {
            for (int i = 0; i < this.AllChallengeCurrentProgress.Count; i++)
            {
                this.AllChallengeCurrentProgress[i] = 0f;
                this.AllChallengeCurrentProgressForDisplay[i] = 0;
                this.AllChallengesMaxProgressThisRound[i] = 0f;
            }
            for (int j = 0; j < this.ActiveChallengeCompleteThisRound.Count; j++)
            {
                this.ActiveChallengeCompleteThisRound[j] = false;
                this.ActiveChallengeFillBarWidthMultipliers[j] = 0f;
            }
            // Queued toasts are marked finished rather than removed, so the queue keeps its
            // length.
            for (int k = 0; k < this.ActiveChallengeJustCompletedForToast.Count; k++)
            {
                this.ActiveChallengeJustCompletedForToast[k] = -1;
            }
            // Every toast timer is left with zero Remaining; IncrimentChallenge resets a slot's
            // timer before that slot's toast is queued again.
            for (int m = 0; m < this.ToastTimers.Count; m++)
            {
                this.ToastTimers[m].Remaining = 0;
            }
        }

        /// <summary>
        /// Zeroes one type's progress after keeping its best value of the round. Example: progress
        /// 7 with a best of 5 makes the best 7 and progress 0; with a best of 9 the best stays 9.
        /// </summary>
        public void ClearProgressOnSpecificType(ChallengeTypes type)
        {
            if (this.AllChallengeCurrentProgress[(int)type] > this.AllChallengesMaxProgressThisRound[(int)type])
            {
                this.AllChallengesMaxProgressThisRound[(int)type] = this.AllChallengeCurrentProgress[(int)type];
            }
            this.AllChallengeCurrentProgress[(int)type] = 0f;
            this.AllChallengeCurrentProgressForDisplay[(int)type] = 0;
        }

        /// <summary>
        /// Checks every type, not only the active ones, and returns false if any has progress above
        /// zero or is marked complete. Only active types can get progress or completion here,
        /// because IncrimentChallenge touches nothing else and GetNewActiveChallengeSet clears both
        /// when the set changes.
        /// </summary>
        public bool IsNoProgressOnActiveChallenges()
        {
            for (int i = 0; i < this.AllChallengeCurrentProgress.Count; i++)
            {
                if ((this.AllChallengeCurrentProgress[i] > 0f) || this.ActiveChallengeComplete[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when no type is part way: every type with progress above zero must be complete. If
        /// no type has any progress, the result is also true.
        /// </summary>
        public bool IsAllCompletedOrEmpty()
        {
            for (int i = 0; i < this.AllChallengeCurrentProgress.Count; i++)
            {
                if ((this.AllChallengeCurrentProgress[i] > 0f) && !this.ActiveChallengeComplete[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks only the types in the active set; an empty set, which is what is left once every
        /// challenge is finally complete, returns true.
        /// </summary>
        public bool IsAllActiveChallengesComplete()
        {
            foreach (int i in this.ActiveChallengeIndices)
            {
                if (!this.ActiveChallengeComplete[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only when every type has passed its last target, which also means
        /// GetNewActiveChallengeSet finds nothing to pick.
        /// </summary>
        public bool IsAllChallengesFinalComplete()
        {
            foreach (bool isFinalComplete in this.AllChallengeFinalComplete)
            {
                if (!isFinalComplete)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Order matters: targets and final flags are reset before SaveChallengeData stores them,
        /// and GetNewActiveChallengeSet runs last so the new descriptions show level-one targets.
        /// </summary>
        public void ResetAllChallengeData()
        {
            for (int i = 0; i < this.AllChallengeCurrentTarget.Count; i++)
            {
                this.AllChallengeCurrentTarget[i] = 0;
            }
            for (int j = 0; j < this.AllChallengeFinalComplete.Count; j++)
            {
                this.AllChallengeFinalComplete[j] = false;
            }
            this.AllCompletedChallengesDescriptionsForSaveData.Clear();
            this.AllCompletedChallengeDatesForSaveData.Clear();
            this.AllCompletedChallengeStarLevelsForSaveData.Clear();
            this.ClearCurrentProgress();
            this.SaveChallengeData();
            this.GetNewActiveChallengeSet();
        }

        /// <summary>
        /// Pages hold three entries each and are numbered from 0. Example: with 7 entries, page 1
        /// covers entries 3 to 5 and 7 &gt; 6, so it is not last; page 2 covers entry 6 and 7 &gt;
        /// 9 fails, so it is last. An empty history makes page 0 the last page.
        /// </summary>
        public bool IsOnLastPageOfCompletedChallenges(int pageNumber)
        {
            if (this.AllCompletedChallengesDescriptionsForSaveData.Count > ((pageNumber + 1) * 3))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts progress only once the scripted tutorial is off, and only for an active type that
        /// has not yet met its current target. When the target is met, the type is marked complete,
        /// its target index moves on, a history record is appended and a toast is queued for its
        /// slot. Later calls for that type are ignored until GetNewActiveChallengeSet resets it.
        /// </summary>
        public void IncrimentChallenge(ChallengeTypes type, float amount)
        {
            if ((Core.isScriptedTutorialTurnedOff && this.ActiveChallengeIndices.Contains((int)type)) && !this.ActiveChallengeComplete[(int)type])
            {
                this.AllChallengeCurrentProgress[(int)type] += amount;
                // The comparison uses the current level's target. Example: with targets 10, 25 and
                // 50 at index 1, progress reaching 25 completes level two and moves the index to
                // 2.
                if ((this.AllChallengeCurrentProgress[(int)type] >= this.AllChallengeTargets[(int)type][this.AllChallengeCurrentTarget[(int)type]]) && (this.AllChallengeCurrentTarget[(int)type] < this.AllChallengeTargets[(int)type].Count))
                {
                    this.ActiveChallengeComplete[(int)type] = true;
                    this.ActiveChallengeCompleteThisRound[(int)type] = true;
                    this.AllChallengeCurrentTarget[(int)type] += 1;
                    // The three history lists are appended together so the same position in each
                    // describes one completion; the star level stored is the index of the level
                    // just met, 0 to 2.
                    this.AllCompletedChallengesDescriptionsForSaveData.Add(this.AllChallengeDescriptionsActive[(int)type]);
                    // ToShortDateString formats with the current culture, so the stored text can
                    // differ between machines.
                    this.AllCompletedChallengeDatesForSaveData.Add("COMPLETED: " + DateTime.Today.ToShortDateString());
                    this.AllCompletedChallengeStarLevelsForSaveData.Add(this.AllChallengeCurrentTarget[(int)type] - 1);
                    // The toast is keyed by the type's slot in the active set, which picks both
                    // the timer and the toast image that get drawn.
                    this.ActiveChallengeJustCompletedForToast.Add(this.FindIndexOfActiveChallengeType((int)type));
                    this.ToastTimers[this.FindIndexOfActiveChallengeType((int)type)].Reset();
                    // Reaching the end of the target list marks the type finally complete, so
                    // GetNewActiveChallengeSet no longer picks it.
                    if (this.AllChallengeCurrentTarget[(int)type] == this.AllChallengeTargets[(int)type].Count)
                    {
                        this.AllChallengeFinalComplete[(int)type] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stores only the target indices, final flags and history; per-round progress and the
        /// active set are not handed over.
        /// </summary>
        public void SaveChallengeData()
        {
            Core.userData.AddChallengeData(this.AllChallengeCurrentTarget, this.AllChallengeFinalComplete, this.AllCompletedChallengesDescriptionsForSaveData, this.AllCompletedChallengeDatesForSaveData, this.AllCompletedChallengeStarLevelsForSaveData);
        }

        /// <summary>
        /// Returns a type's position in the active set. A type not in the set also returns 0, the
        /// same as the first slot, so callers must check membership first, as IncrimentChallenge
        /// does.
        /// </summary>
        public int FindIndexOfActiveChallengeType(int type)
        {
            for (int i = 0; i < this.ActiveChallengeIndices.Count; i++)
            {
                if (this.ActiveChallengeIndices[i] == type)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Draws one page of up to three history entries, newest first, by reversing copies of the
        /// three parallel lists. Example: with 5 entries, page 1 shows reversed positions 3 and 4,
        /// the two oldest. Rows start at (320, 205) and step down 90 pixels, with the date 130
        /// pixels right of and 33 below its description.
        /// </summary>
        public void DrawCompletedChallenges(int pageNumber)
        {
            if (this.AllCompletedChallengesDescriptionsForSaveData.Count > (pageNumber * 3))
            {
                Vector2 position = new Vector2(320f, 205f);
                // Copies are reversed so the stored lists keep their oldest-first order for
                // saving.
                List<string> descriptions = new List<string>(this.AllCompletedChallengesDescriptionsForSaveData);
                descriptions.Reverse();
                List<string> dates = new List<string>(this.AllCompletedChallengeDatesForSaveData);
                dates.Reverse();
                List<int> starLevels = new List<int>(this.AllCompletedChallengeStarLevelsForSaveData);
                starLevels.Reverse();
                if (this.AllCompletedChallengesDescriptionsForSaveData.Count > (pageNumber * 3))
                {
                    // Position pageNumber * 3 of the reversed lists is the newest entry on this
                    // page.
                    Core.spriteBatch.DrawUIString(Core.font25, descriptions[pageNumber * 3], position, Color.Black);
                    Core.spriteBatch.DrawUIString(Core.font, dates[pageNumber * 3], new Vector2(position.X + 130f, position.Y + 33f), Color.Black);
                    this.DrawStarLevelAtPos(starLevels[pageNumber * 3], position);
                    position.Y += 90f;
                }
                if (this.AllCompletedChallengesDescriptionsForSaveData.Count > ((pageNumber * 3) + 1))
                {
                    Core.spriteBatch.DrawUIString(Core.font25, descriptions[(pageNumber * 3) + 1], position, Color.Black);
                    Core.spriteBatch.DrawUIString(Core.font, dates[(pageNumber * 3) + 1], new Vector2(position.X + 130f, position.Y + 33f), Color.Black);
                    this.DrawStarLevelAtPos(starLevels[(pageNumber * 3) + 1], position);
                    position.Y += 90f;
                }
                if (this.AllCompletedChallengesDescriptionsForSaveData.Count > ((pageNumber * 3) + 2))
                {
                    Core.spriteBatch.DrawUIString(Core.font25, descriptions[(pageNumber * 3) + 2], position, Color.Black);
                    Core.spriteBatch.DrawUIString(Core.font, dates[(pageNumber * 3) + 2], new Vector2(position.X + 130f, position.Y + 33f), Color.Black);
                    this.DrawStarLevelAtPos(starLevels[(pageNumber * 3) + 2], position);
                }
            }
        }

        /// <summary>
        /// Star level indices 0, 1 and 2 pick the three star images, and any other value draws
        /// nothing; the star sits 5 pixels left of and 32 pixels below pos.
        /// </summary>
        public void DrawStarLevelAtPos(int starLevel, Vector2 pos)
        {
            if (starLevel == 0)
            {
                Core.spriteBatch.Draw(this.ChallengeStarLevel1.Texture, new Rectangle(((int)pos.X) - 5, ((int)pos.Y) + 32, (int)this.ChallengeStarLevel1.Scale.X, (int)this.ChallengeStarLevel1.Scale.Y), this.ChallengeStarLevel1.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
            }
            else if (starLevel == 1)
            {
                Core.spriteBatch.Draw(this.ChallengeStarLevel2.Texture, new Rectangle(((int)pos.X) - 5, ((int)pos.Y) + 32, (int)this.ChallengeStarLevel2.Scale.X, (int)this.ChallengeStarLevel2.Scale.Y), this.ChallengeStarLevel2.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
            }
            else if (starLevel == 2)
            {
                Core.spriteBatch.Draw(this.ChallengeStarLevel3.Texture, new Rectangle(((int)pos.X) - 5, ((int)pos.Y) + 32, (int)this.ChallengeStarLevel3.Scale.X, (int)this.ChallengeStarLevel3.Scale.Y), this.ChallengeStarLevel3.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Draws the bubble at (165, 120) and its heading at (425, 145), then the animated active
        /// rows. The depth values 1 and 0.99 only order these layers when the sprite batch sorts by
        /// depth.
        /// </summary>
        public void DrawChallengeIntro()
        {
            Core.spriteBatch.Draw(this.ChallengeBubble.Texture, new Rectangle(165, 120, (int)this.ChallengeBubble.Scale.X, (int)this.ChallengeBubble.Scale.Y), this.ChallengeBubble.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
            Core.spriteBatch.Draw(this.ChallengeBubbleText_Challenges.Texture, new Rectangle(425, 145, (int)this.ChallengeBubbleText_Challenges.Scale.X, (int)this.ChallengeBubbleText_Challenges.Scale.Y), this.ChallengeBubbleText_Challenges.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.99f);
            this.DrawCurrentChallenges();
        }

        /// <summary>
        /// Draws at most one toast, at three quarters of its image size at (180, 605). It picks the
        /// first slot, in order 0 to 2, whose timer is not done and is not at its full duration; a
        /// timer still at full duration counts as not started.
        /// </summary>
        public void DrawChallengeToast()
        {
            float toastScale = 0.75f;
            int toastX = 180;
            int toastY = 605;
            if (!this.ToastTimers[0].IsDone && (this.ToastTimers[0].Remaining != this.ToastTimers[0].Duration))
            {
                Core.spriteBatch.Draw(this.ChallengeToast1.Texture, new Rectangle(toastX, toastY, (int)(this.ChallengeToast1.Scale.X * toastScale), (int)(this.ChallengeToast1.Scale.Y * toastScale)), this.ChallengeToast1.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
            }
            else if (!this.ToastTimers[1].IsDone && (this.ToastTimers[1].Remaining != this.ToastTimers[1].Duration))
            {
                Core.spriteBatch.Draw(this.ChallengeToast2.Texture, new Rectangle(toastX, toastY, (int)(this.ChallengeToast2.Scale.X * toastScale), (int)(this.ChallengeToast2.Scale.Y * toastScale)), this.ChallengeToast2.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
            }
            else if (!this.ToastTimers[2].IsDone && (this.ToastTimers[2].Remaining != this.ToastTimers[2].Duration))
            {
                Core.spriteBatch.Draw(this.ChallengeToast3.Texture, new Rectangle(toastX, toastY, (int)(this.ChallengeToast3.Scale.X * toastScale), (int)(this.ChallengeToast3.Scale.Y * toastScale)), this.ChallengeToast3.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
            }
        }

        /// <summary>
        /// Same layout as DrawChallengeIntro; the counts and bars come from whichever of
        /// UpdateResults or UpdateResultsOutro ran last.
        /// </summary>
        public void DrawChallengeResults()
        {
            Core.spriteBatch.Draw(this.ChallengeBubble.Texture, new Rectangle(165, 120, (int)this.ChallengeBubble.Scale.X, (int)this.ChallengeBubble.Scale.Y), this.ChallengeBubble.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
            Core.spriteBatch.Draw(this.ChallengeBubbleText_Challenges.Texture, new Rectangle(425, 145, (int)this.ChallengeBubbleText_Challenges.Scale.X, (int)this.ChallengeBubbleText_Challenges.Scale.Y), this.ChallengeBubbleText_Challenges.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.99f);
            this.DrawCurrentChallenges();
        }

        /// <summary>
        /// Draws the active rows without animation: each bar and count is either full, for a
        /// completed challenge, or empty. Each row shows the filled-in description, a star for the
        /// level, the bar, a right-aligned count and, when complete, a check mark.
        /// </summary>
        public void DrawCurrentChallengesForMainMenu()
        {
            // Rows start at (320, 205), and each one takes 90 pixels of height.
            Vector2 position = new Vector2(320f, 205f);
            foreach (int i in this.ActiveChallengeIndices)
            {
                Core.spriteBatch.DrawUIString(Core.font25, this.AllChallengeDescriptionsActive[i], new Vector2(position.X - 20f, position.Y + 3f), Color.Black);
                // The star shows the level being played; for a completed type the index has
                // already moved on, so one is taken off. Example: once level two is met the index
                // is 2, and 2 - 1 = 1 picks the second star.
                if ((this.ActiveChallengeComplete[i] && ((this.AllChallengeCurrentTarget[i] - 1) == 0)) || (!this.ActiveChallengeComplete[i] && (this.AllChallengeCurrentTarget[i] == 0)))
                {
                    Core.spriteBatch.Draw(this.ChallengeStarLevel1.Texture, new Rectangle(((int)position.X) + 680, ((int)position.Y) + 5, (int)this.ChallengeStarLevel1.Scale.X, (int)this.ChallengeStarLevel1.Scale.Y), this.ChallengeStarLevel1.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                else if ((this.ActiveChallengeComplete[i] && ((this.AllChallengeCurrentTarget[i] - 1) == 1)) || (!this.ActiveChallengeComplete[i] && (this.AllChallengeCurrentTarget[i] == 1)))
                {
                    Core.spriteBatch.Draw(this.ChallengeStarLevel2.Texture, new Rectangle(((int)position.X) + 680, ((int)position.Y) + 5, (int)this.ChallengeStarLevel2.Scale.X, (int)this.ChallengeStarLevel2.Scale.Y), this.ChallengeStarLevel2.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                else if ((this.ActiveChallengeComplete[i] && ((this.AllChallengeCurrentTarget[i] - 1) == 2)) || (!this.ActiveChallengeComplete[i] && (this.AllChallengeCurrentTarget[i] == 2)))
                {
                    Core.spriteBatch.Draw(this.ChallengeStarLevel3.Texture, new Rectangle(((int)position.X) + 680, ((int)position.Y) + 5, (int)this.ChallengeStarLevel3.Scale.X, (int)this.ChallengeStarLevel3.Scale.Y), this.ChallengeStarLevel3.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                // Same target choice as in UpdateResults: the level just met for a completed type,
                // otherwise the current one.
                int target = this.ActiveChallengeComplete[i] ? this.AllChallengeTargets[i][this.AllChallengeCurrentTarget[i] - 1] : this.AllChallengeTargets[i][this.AllChallengeCurrentTarget[i]];
                // On the main menu the bar and count are full for a completed challenge or empty, with
                // no partial fill.
                float fillMultiplier = this.ActiveChallengeComplete[i] ? 1f : 0f;
                // The bar is three layers: a black 640 by 25 frame, a white 634 by 19 gap inset 3
                // pixels, and the black fill whose width is 640 times the multiplier, at depths
                // 0.02, 0.01 and 0.
                Core.spriteBatch.Draw(this.ChallengeFillBarBackground.Texture, new Rectangle(((int)position.X) - 20, ((int)position.Y) + 46, 640, 25), this.ChallengeFillBarBackground.Region, Color.Black, 0f, Vector2.Zero, SpriteEffects.None, 0.02f);
                Core.spriteBatch.Draw(this.ChallengeFillBarEmptyMiddle.Texture, new Rectangle((((int)position.X) + 3) - 20, ((int)position.Y) + 49, 634, 19), this.ChallengeFillBarEmptyMiddle.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                Core.spriteBatch.Draw(this.ChallengeFillBar.Texture, new Rectangle(((int)position.X) - 20, ((int)position.Y) + 46, (int)(640f * fillMultiplier), 25), this.ChallengeFillBar.Region, Color.Black, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                // For an unfinished type the count shows the display value, which
                // ClearCurrentProgress sets to 0.
                string text = (this.ActiveChallengeComplete[i] ? target : this.AllChallengeCurrentProgressForDisplay[i]).ToString() + "/" + target.ToString();
                Vector2 textSize = Core.font.MeasureString(text);
                // Right-aligns the count so its right edge sits at X 1090 (320 + 770) whatever its
                // width.
                Vector2 new_pos = new Vector2((position.X + 770f) - textSize.X, position.Y + 33f);
                Core.spriteBatch.DrawUIString(Core.font, text, new_pos, Color.Black);
                // The check mark sits 117 pixels left of and 2 pixels above the row's origin.
                if (this.ActiveChallengeComplete[i])
                {
                    Core.spriteBatch.Draw(this.ChallengeCheckMark.Texture, new Rectangle(((int)position.X) - 117, ((int)position.Y) - 2, (int)this.ChallengeCheckMark.Scale.X, (int)this.ChallengeCheckMark.Scale.Y), this.ChallengeCheckMark.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                position.Y += 90f;
            }
            // position.X never changes in the row loop, so x is 210; the badge Y values 215, 305
            // and 395 sit 10 pixels below the row tops 205, 295 and 385.
            int x = (int)(position.X - 110f);
            int numberY = 215;
            for (int j = 0; j < this.ActiveChallengeIndices.Count; j++)
            {
                if (j == 0)
                {
                    Core.spriteBatch.Draw(this.ChallengeNumber1.Texture, new Rectangle(x, numberY, (int)this.ChallengeNumber1.Scale.X, (int)this.ChallengeNumber1.Scale.Y), this.ChallengeNumber1.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                }
                else if (j == 1)
                {
                    Core.spriteBatch.Draw(this.ChallengeNumber2.Texture, new Rectangle(x, numberY + 90, (int)this.ChallengeNumber2.Scale.X, (int)this.ChallengeNumber2.Scale.Y), this.ChallengeNumber2.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                }
                else if (j == 2)
                {
                    Core.spriteBatch.Draw(this.ChallengeNumber3.Texture, new Rectangle(x, numberY + 180, (int)this.ChallengeNumber3.Scale.X, (int)this.ChallengeNumber3.Scale.Y), this.ChallengeNumber3.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                }
            }
        }

        /// <summary>
        /// Same layout as DrawCurrentChallengesForMainMenu plus the bubble and heading, but the
        /// bars and counts show live progress, taken as the higher of this round's best and current
        /// values.
        /// </summary>
        public void DrawCurrentChallengesForPauseMenu()
        {
            Core.spriteBatch.Draw(this.ChallengeBubble.Texture, new Rectangle(165, 120, (int)this.ChallengeBubble.Scale.X, (int)this.ChallengeBubble.Scale.Y), this.ChallengeBubble.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1f);
            Core.spriteBatch.Draw(this.ChallengeBubbleText_Challenges.Texture, new Rectangle(425, 145, (int)this.ChallengeBubbleText_Challenges.Scale.X, (int)this.ChallengeBubbleText_Challenges.Scale.Y), this.ChallengeBubbleText_Challenges.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.99f);
            Vector2 position = new Vector2(320f, 205f);
            foreach (int i in this.ActiveChallengeIndices)
            {
                Core.spriteBatch.DrawUIString(Core.font25, this.AllChallengeDescriptionsActive[i], new Vector2(position.X - 20f, position.Y + 3f), Color.Black);
                if ((this.ActiveChallengeComplete[i] && ((this.AllChallengeCurrentTarget[i] - 1) == 0)) || (!this.ActiveChallengeComplete[i] && (this.AllChallengeCurrentTarget[i] == 0)))
                {
                    Core.spriteBatch.Draw(this.ChallengeStarLevel1.Texture, new Rectangle(((int)position.X) + 680, ((int)position.Y) + 5, (int)this.ChallengeStarLevel1.Scale.X, (int)this.ChallengeStarLevel1.Scale.Y), this.ChallengeStarLevel1.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                else if ((this.ActiveChallengeComplete[i] && ((this.AllChallengeCurrentTarget[i] - 1) == 1)) || (!this.ActiveChallengeComplete[i] && (this.AllChallengeCurrentTarget[i] == 1)))
                {
                    Core.spriteBatch.Draw(this.ChallengeStarLevel2.Texture, new Rectangle(((int)position.X) + 680, ((int)position.Y) + 5, (int)this.ChallengeStarLevel2.Scale.X, (int)this.ChallengeStarLevel2.Scale.Y), this.ChallengeStarLevel2.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                else if ((this.ActiveChallengeComplete[i] && ((this.AllChallengeCurrentTarget[i] - 1) == 2)) || (!this.ActiveChallengeComplete[i] && (this.AllChallengeCurrentTarget[i] == 2)))
                {
                    Core.spriteBatch.Draw(this.ChallengeStarLevel3.Texture, new Rectangle(((int)position.X) + 680, ((int)position.Y) + 5, (int)this.ChallengeStarLevel3.Scale.X, (int)this.ChallengeStarLevel3.Scale.Y), this.ChallengeStarLevel3.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                int target = this.ActiveChallengeComplete[i] ? this.AllChallengeTargets[i][this.AllChallengeCurrentTarget[i] - 1] : this.AllChallengeTargets[i][this.AllChallengeCurrentTarget[i]];
                // Example: a best of 12.7 and a current value of 3 give progress 12; with target
                // 50 the multiplier is 0.24, a 153-pixel fill.
                float progress = (this.AllChallengesMaxProgressThisRound[i] > this.AllChallengeCurrentProgress[i]) ? ((int)this.AllChallengesMaxProgressThisRound[i]) : ((int)this.AllChallengeCurrentProgress[i]);
                float fillMultiplier = this.ActiveChallengeComplete[i] ? 1f : (progress / target);
                Core.spriteBatch.Draw(this.ChallengeFillBarBackground.Texture, new Rectangle(((int)position.X) - 20, ((int)position.Y) + 46, 640, 25), this.ChallengeFillBarBackground.Region, Color.Black, 0f, Vector2.Zero, SpriteEffects.None, 0.02f);
                Core.spriteBatch.Draw(this.ChallengeFillBarEmptyMiddle.Texture, new Rectangle((((int)position.X) + 3) - 20, ((int)position.Y) + 49, 634, 19), this.ChallengeFillBarEmptyMiddle.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                Core.spriteBatch.Draw(this.ChallengeFillBar.Texture, new Rectangle(((int)position.X) - 20, ((int)position.Y) + 46, (int)(640f * fillMultiplier), 25), this.ChallengeFillBar.Region, Color.Black, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                // For a completed type the count shows the target itself, so it reads full even
                // when progress went past it.
                string text = (this.ActiveChallengeComplete[i] ? target : (int)progress).ToString() + "/" + target.ToString();
                Vector2 textSize = Core.font.MeasureString(text);
                Vector2 new_pos = new Vector2((position.X + 770f) - textSize.X, position.Y + 33f);
                Core.spriteBatch.DrawUIString(Core.font, text, new_pos, Color.Black);
                if (this.ActiveChallengeComplete[i])
                {
                    Core.spriteBatch.Draw(this.ChallengeCheckMark.Texture, new Rectangle(((int)position.X) - 117, ((int)position.Y) - 2, (int)this.ChallengeCheckMark.Scale.X, (int)this.ChallengeCheckMark.Scale.Y), this.ChallengeCheckMark.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                position.Y += 90f;
            }
            int x = (int)(position.X - 110f);
            int numberY = 215;
            for (int j = 0; j < this.ActiveChallengeIndices.Count; j++)
            {
                if (j == 0)
                {
                    Core.spriteBatch.Draw(this.ChallengeNumber1.Texture, new Rectangle(x, numberY, (int)this.ChallengeNumber1.Scale.X, (int)this.ChallengeNumber1.Scale.Y), this.ChallengeNumber1.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                }
                else if (j == 1)
                {
                    Core.spriteBatch.Draw(this.ChallengeNumber2.Texture, new Rectangle(x, numberY + 90, (int)this.ChallengeNumber2.Scale.X, (int)this.ChallengeNumber2.Scale.Y), this.ChallengeNumber2.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                }
                else if (j == 2)
                {
                    Core.spriteBatch.Draw(this.ChallengeNumber3.Texture, new Rectangle(x, numberY + 180, (int)this.ChallengeNumber3.Scale.X, (int)this.ChallengeNumber3.Scale.Y), this.ChallengeNumber3.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                }
            }
        }

        /// <summary>
        /// Draws the active rows from the values the results animations write, so the bar widths
        /// and counts move while FillBarTimer runs.
        /// </summary>
        public void DrawCurrentChallenges()
        {
            Vector2 position = new Vector2(320f, 205f);
            foreach (int i in this.ActiveChallengeIndices)
            {
                Core.spriteBatch.DrawUIString(Core.font25, this.AllChallengeDescriptionsActive[i], new Vector2(position.X - 20f, position.Y + 3f), Color.Black);
                if ((this.ActiveChallengeComplete[i] && ((this.AllChallengeCurrentTarget[i] - 1) == 0)) || (!this.ActiveChallengeComplete[i] && (this.AllChallengeCurrentTarget[i] == 0)))
                {
                    Core.spriteBatch.Draw(this.ChallengeStarLevel1.Texture, new Rectangle(((int)position.X) + 680, ((int)position.Y) + 5, (int)this.ChallengeStarLevel1.Scale.X, (int)this.ChallengeStarLevel1.Scale.Y), this.ChallengeStarLevel1.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                else if ((this.ActiveChallengeComplete[i] && ((this.AllChallengeCurrentTarget[i] - 1) == 1)) || (!this.ActiveChallengeComplete[i] && (this.AllChallengeCurrentTarget[i] == 1)))
                {
                    Core.spriteBatch.Draw(this.ChallengeStarLevel2.Texture, new Rectangle(((int)position.X) + 680, ((int)position.Y) + 5, (int)this.ChallengeStarLevel2.Scale.X, (int)this.ChallengeStarLevel2.Scale.Y), this.ChallengeStarLevel2.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                else if ((this.ActiveChallengeComplete[i] && ((this.AllChallengeCurrentTarget[i] - 1) == 2)) || (!this.ActiveChallengeComplete[i] && (this.AllChallengeCurrentTarget[i] == 2)))
                {
                    Core.spriteBatch.Draw(this.ChallengeStarLevel3.Texture, new Rectangle(((int)position.X) + 680, ((int)position.Y) + 5, (int)this.ChallengeStarLevel3.Scale.X, (int)this.ChallengeStarLevel3.Scale.Y), this.ChallengeStarLevel3.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                int target = this.ActiveChallengeComplete[i] ? this.AllChallengeTargets[i][this.AllChallengeCurrentTarget[i] - 1] : this.AllChallengeTargets[i][this.AllChallengeCurrentTarget[i]];
                Core.spriteBatch.Draw(this.ChallengeFillBarBackground.Texture, new Rectangle(((int)position.X) - 20, ((int)position.Y) + 46, 640, 25), this.ChallengeFillBarBackground.Region, Color.Black, 0f, Vector2.Zero, SpriteEffects.None, 0.02f);
                Core.spriteBatch.Draw(this.ChallengeFillBarEmptyMiddle.Texture, new Rectangle((((int)position.X) + 3) - 20, ((int)position.Y) + 49, 634, 19), this.ChallengeFillBarEmptyMiddle.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                // The width comes from the multiplier that UpdateResults or UpdateResultsOutro
                // wrote; 0.5 gives 320 pixels.
                Core.spriteBatch.Draw(this.ChallengeFillBar.Texture, new Rectangle(((int)position.X) - 20, ((int)position.Y) + 46, (int)(640f * this.ActiveChallengeFillBarWidthMultipliers[i]), 25), this.ChallengeFillBar.Region, Color.Black, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                // The count shows the animated display value, not the raw progress.
                string text = this.AllChallengeCurrentProgressForDisplay[i].ToString() + "/" + target.ToString();
                Vector2 textSize = Core.font.MeasureString(text);
                Vector2 new_pos = new Vector2((position.X + 770f) - textSize.X, position.Y + 33f);
                Core.spriteBatch.DrawUIString(Core.font, text, new_pos, Color.Black);
                // A challenge completed this round gets its check mark only once FillBarTimer is
                // done, after its bar has filled; one completed in an earlier round shows it at
                // once.
                if (this.ActiveChallengeComplete[i] && (!this.ActiveChallengeCompleteThisRound[i] || (this.ActiveChallengeCompleteThisRound[i] && this.FillBarTimer.IsDone)))
                {
                    Core.spriteBatch.Draw(this.ChallengeCheckMark.Texture, new Rectangle(((int)position.X) - 117, ((int)position.Y) - 2, (int)this.ChallengeCheckMark.Scale.X, (int)this.ChallengeCheckMark.Scale.Y), this.ChallengeCheckMark.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
                position.Y += 90f;
            }
            int x = (int)(position.X - 110f);
            int numberY = 215;
            // A numbered badge is drawn for each active slot, so a set of fewer than three shows
            // fewer badges.
            for (int j = 0; j < this.ActiveChallengeIndices.Count; j++)
            {
                if (j == 0)
                {
                    Core.spriteBatch.Draw(this.ChallengeNumber1.Texture, new Rectangle(x, numberY, (int)this.ChallengeNumber1.Scale.X, (int)this.ChallengeNumber1.Scale.Y), this.ChallengeNumber1.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                }
                else if (j == 1)
                {
                    Core.spriteBatch.Draw(this.ChallengeNumber2.Texture, new Rectangle(x, numberY + 90, (int)this.ChallengeNumber2.Scale.X, (int)this.ChallengeNumber2.Scale.Y), this.ChallengeNumber2.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                }
                else if (j == 2)
                {
                    Core.spriteBatch.Draw(this.ChallengeNumber3.Texture, new Rectangle(x, numberY + 180, (int)this.ChallengeNumber3.Scale.X, (int)this.ChallengeNumber3.Scale.Y), this.ChallengeNumber3.Region, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.01f);
                }
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares every list, timer and texture quad with
        /// this instance, so a progress change through one is seen by the other.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Builds a new manager from a template: one three-level target list and one description
        /// per challenge section, added in the fixed order that ChallengeTypes values index. The
        /// result still needs Initialize before use.
        /// </summary>
        public ChallengeManager FromTemplate(ContentManager content, ChallengeTemplate template)
        {
            ChallengeManager manager = new ChallengeManager();
            manager.AllChallengeDescriptions = new List<string>();
            manager.AllChallengeTargets = new List<List<int>>();
            // Each section's three targets go in level order and become entries 0, 1 and 2 for
            // AllChallengeCurrentTarget.
            List<int> getXTotalDistanceTargets = new List<int>(3);
            getXTotalDistanceTargets.Add(template.GetXTotalDistance.Level1Target);
            getXTotalDistanceTargets.Add(template.GetXTotalDistance.Level2Target);
            getXTotalDistanceTargets.Add(template.GetXTotalDistance.Level3Target);
            manager.AllChallengeTargets.Add(getXTotalDistanceTargets);
            manager.AllChallengeDescriptions.Add(template.GetXTotalDistance.ChallengeDescription);
            List<int> eatXTotalPeopleTargets = new List<int>(3);
            eatXTotalPeopleTargets.Add(template.EatXTotalPeople.Level1Target);
            eatXTotalPeopleTargets.Add(template.EatXTotalPeople.Level2Target);
            eatXTotalPeopleTargets.Add(template.EatXTotalPeople.Level3Target);
            manager.AllChallengeTargets.Add(eatXTotalPeopleTargets);
            manager.AllChallengeDescriptions.Add(template.EatXTotalPeople.ChallengeDescription);
            List<int> cloudTouchXTimesTargets = new List<int>(3);
            cloudTouchXTimesTargets.Add(template.CloudTouchXTimes.Level1Target);
            cloudTouchXTimesTargets.Add(template.CloudTouchXTimes.Level2Target);
            cloudTouchXTimesTargets.Add(template.CloudTouchXTimes.Level3Target);
            manager.AllChallengeTargets.Add(cloudTouchXTimesTargets);
            manager.AllChallengeDescriptions.Add(template.CloudTouchXTimes.ChallengeDescription);
            List<int> travelXWithHighHealthTargets = new List<int>(3);
            travelXWithHighHealthTargets.Add(template.TravelXWithHighHealth.Level1Target);
            travelXWithHighHealthTargets.Add(template.TravelXWithHighHealth.Level2Target);
            travelXWithHighHealthTargets.Add(template.TravelXWithHighHealth.Level3Target);
            manager.AllChallengeTargets.Add(travelXWithHighHealthTargets);
            manager.AllChallengeDescriptions.Add(template.TravelXWithHighHealth.ChallengeDescription);
            List<int> travelXWithLowHealthTargets = new List<int>(3);
            travelXWithLowHealthTargets.Add(template.TravelXWithLowHealth.Level1Target);
            travelXWithLowHealthTargets.Add(template.TravelXWithLowHealth.Level2Target);
            travelXWithLowHealthTargets.Add(template.TravelXWithLowHealth.Level3Target);
            manager.AllChallengeTargets.Add(travelXWithLowHealthTargets);
            manager.AllChallengeDescriptions.Add(template.TravelXWithLowHealth.ChallengeDescription);
            List<int> eatXPeopleUsingOilTargets = new List<int>(3);
            eatXPeopleUsingOilTargets.Add(template.EatXPeopleUsingOil.Level1Target);
            eatXPeopleUsingOilTargets.Add(template.EatXPeopleUsingOil.Level2Target);
            eatXPeopleUsingOilTargets.Add(template.EatXPeopleUsingOil.Level3Target);
            manager.AllChallengeTargets.Add(eatXPeopleUsingOilTargets);
            manager.AllChallengeDescriptions.Add(template.EatXPeopleUsingOil.ChallengeDescription);
            List<int> eatXPeopleUsingTornadoTargets = new List<int>(3);
            eatXPeopleUsingTornadoTargets.Add(template.EatXPeopleUsingTornado.Level1Target);
            eatXPeopleUsingTornadoTargets.Add(template.EatXPeopleUsingTornado.Level2Target);
            eatXPeopleUsingTornadoTargets.Add(template.EatXPeopleUsingTornado.Level3Target);
            manager.AllChallengeTargets.Add(eatXPeopleUsingTornadoTargets);
            manager.AllChallengeDescriptions.Add(template.EatXPeopleUsingTornado.ChallengeDescription);
            List<int> smashXPowerUpsTargets = new List<int>(3);
            smashXPowerUpsTargets.Add(template.SmashXPowerUps.Level1Target);
            smashXPowerUpsTargets.Add(template.SmashXPowerUps.Level2Target);
            smashXPowerUpsTargets.Add(template.SmashXPowerUps.Level3Target);
            manager.AllChallengeTargets.Add(smashXPowerUpsTargets);
            manager.AllChallengeDescriptions.Add(template.SmashXPowerUps.ChallengeDescription);
            List<int> reachXWithoutPowerUpsTargets = new List<int>(3);
            reachXWithoutPowerUpsTargets.Add(template.ReachXWithoutPowerUps.Level1Target);
            reachXWithoutPowerUpsTargets.Add(template.ReachXWithoutPowerUps.Level2Target);
            reachXWithoutPowerUpsTargets.Add(template.ReachXWithoutPowerUps.Level3Target);
            manager.AllChallengeTargets.Add(reachXWithoutPowerUpsTargets);
            manager.AllChallengeDescriptions.Add(template.ReachXWithoutPowerUps.ChallengeDescription);
            List<int> angelsEatXPeopleTargets = new List<int>(3);
            angelsEatXPeopleTargets.Add(template.AngelsEatXPeople.Level1Target);
            angelsEatXPeopleTargets.Add(template.AngelsEatXPeople.Level2Target);
            angelsEatXPeopleTargets.Add(template.AngelsEatXPeople.Level3Target);
            manager.AllChallengeTargets.Add(angelsEatXPeopleTargets);
            manager.AllChallengeDescriptions.Add(template.AngelsEatXPeople.ChallengeDescription);
            List<int> travelXWith3AngelsTargets = new List<int>(3);
            travelXWith3AngelsTargets.Add(template.TravelXWith3Angels.Level1Target);
            travelXWith3AngelsTargets.Add(template.TravelXWith3Angels.Level2Target);
            travelXWith3AngelsTargets.Add(template.TravelXWith3Angels.Level3Target);
            manager.AllChallengeTargets.Add(travelXWith3AngelsTargets);
            manager.AllChallengeDescriptions.Add(template.TravelXWith3Angels.ChallengeDescription);
            List<int> maxAirtimeOfXTargets = new List<int>(3);
            maxAirtimeOfXTargets.Add(template.MaxAirtimeOfX.Level1Target);
            maxAirtimeOfXTargets.Add(template.MaxAirtimeOfX.Level2Target);
            maxAirtimeOfXTargets.Add(template.MaxAirtimeOfX.Level3Target);
            manager.AllChallengeTargets.Add(maxAirtimeOfXTargets);
            manager.AllChallengeDescriptions.Add(template.MaxAirtimeOfX.ChallengeDescription);
            List<int> getXCloudTouchesInARowTargets = new List<int>(3);
            getXCloudTouchesInARowTargets.Add(template.GetXCloudTouchesInARow.Level1Target);
            getXCloudTouchesInARowTargets.Add(template.GetXCloudTouchesInARow.Level2Target);
            getXCloudTouchesInARowTargets.Add(template.GetXCloudTouchesInARow.Level3Target);
            manager.AllChallengeTargets.Add(getXCloudTouchesInARowTargets);
            manager.AllChallengeDescriptions.Add(template.GetXCloudTouchesInARow.ChallengeDescription);
            List<int> reachXWithoutCloudTouchesTargets = new List<int>(3);
            reachXWithoutCloudTouchesTargets.Add(template.ReachXWithoutCloudTouches.Level1Target);
            reachXWithoutCloudTouchesTargets.Add(template.ReachXWithoutCloudTouches.Level2Target);
            reachXWithoutCloudTouchesTargets.Add(template.ReachXWithoutCloudTouches.Level3Target);
            manager.AllChallengeTargets.Add(reachXWithoutCloudTouchesTargets);
            manager.AllChallengeDescriptions.Add(template.ReachXWithoutCloudTouches.ChallengeDescription);
            List<int> reachXWithoutGroundSmashingTargets = new List<int>(3);
            reachXWithoutGroundSmashingTargets.Add(template.ReachXWithoutGroundSmashing.Level1Target);
            reachXWithoutGroundSmashingTargets.Add(template.ReachXWithoutGroundSmashing.Level2Target);
            reachXWithoutGroundSmashingTargets.Add(template.ReachXWithoutGroundSmashing.Level3Target);
            manager.AllChallengeTargets.Add(reachXWithoutGroundSmashingTargets);
            manager.AllChallengeDescriptions.Add(template.ReachXWithoutGroundSmashing.ChallengeDescription);
            // A separate copy, so filling in placeholders for active types leaves the raw
            // descriptions intact for later picks.
            manager.AllChallengeDescriptionsActive = new List<string>(manager.AllChallengeDescriptions);
            // Copies the template's key for the Key property.
            manager.key = template.Key;
            return manager;
        }

        public string Key
        {
            get
            {
                return this.key;
            }
        }

        public ChallengeTemplate ToTemplate(string key)
        {
            // Conversion back to a template is not supported; every call throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
