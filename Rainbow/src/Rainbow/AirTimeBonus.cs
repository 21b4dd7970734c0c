/*
 * Tracks how long the player stays in the air and turns each full second aloft into a life reward.
 * Update is called once per frame with the in-air flag. Every takeoff or landing restarts the
 * count; while airborne, a 1000 ms timer steps through five progress pieces. Each completed fill
 * raises the streak count, exposes the reward through LifeThisFrame, and starts a 500 ms animation
 * that moves the final piece between the HUD corner and the cloud. Draw reads the same index,
 * streak and transfer state, so Load must run before either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Firewood;


namespace Rainbow
{
    public class AirTimeBonus
    {
        //Textures
        private List<TextureQuad> ProgressBarTextures;
        /// <summary>
        /// Nine badges, loaded as AirStreak1 to AirStreak9, so entry i shows a streak of i + 1
        /// fills.
        /// </summary>
        private List<TextureQuad> StreakCountTextures;
        /// <summary>
        /// Times one fill while airborne; Update treats Remaining near Duration as the start of a
        /// fill.
        /// </summary>
        private GameTimer TimerTotalForBonus;
        private GameTimer TimerDepositTransition;
        private Vector3 PositionFixed;
        private Vector3 PositionTransitioning;
        /// <summary>
        /// Piece drawn while filling, 0 to 4; piece 5 is used only by the transfer animation.
        /// </summary>
        private int ProgressBarIndex;
        private int NumberOfProgressBarPieces;
        private int AmountOfLifePerFill;
        /// <summary>
        /// Completed fills in the current airborne stretch; zeroed whenever the in-air state
        /// changes.
        /// </summary>
        private int FillsInThisAir;
        /// <summary>
        /// Life earned in the current Update call only; it is zeroed at the start of each call, so
        /// callers must read it after Update in the same frame.
        /// </summary>
        public int LifeThisFrame;
        private bool isFilling;
        private bool isTransferring;
        /// <summary>
        /// Highest FillsInThisAir reached so far; Update only raises it and never clears it.
        /// </summary>
        public int mostAirThisRound;

        private Vector2 StartingScale;
        private Vector2 EndingScale;
        private float scaleMultStart;
        private float scaleMultEnd;


        public void Load()
        {       
            TimerTotalForBonus = new GameTimer();
            TimerTotalForBonus.Duration = 1000;
            TimerDepositTransition = new GameTimer();
            TimerDepositTransition.Duration = 500; //milliseconds for the transition to occur

            // Top-left screen corner of the bar, since Draw uses Translation as a rectangle
            // corner.
            PositionFixed = new Vector3(1075, 70, 0);
            PositionTransitioning = new Vector3(100, 10, 0);


            StartingScale = new Vector2(150, 150);
            EndingScale = new Vector2(10, 10);
            scaleMultStart = 0.75f;
            scaleMultEnd = 0.1f;

            ProgressBarIndex = 0;
            NumberOfProgressBarPieces = 6;
            // Read from GameParams.Active, so the templates must be loaded and Active set before
            // Load runs.
            AmountOfLifePerFill = GameParams.Active.AirTimeBonusLife;
            FillsInThisAir = 0;
            LifeThisFrame = 0;
            isFilling = false;
            isTransferring = false;




            ProgressBarTextures = new List<TextureQuad>(NumberOfProgressBarPieces);
            for (int i = 0; i < NumberOfProgressBarPieces; i++)
            {
                TextureQuad temp = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("AirBonus" + i.ToString()));
                temp.Translation = PositionFixed;
                temp.FixedScaleDelta = scaleMultStart;
                ProgressBarTextures.Add(temp);
            }
            // Replaces the (150, 150) set above, so the transfer animation starts at the first
            // piece's own size and shrinks to scaleMultEnd times it.
            StartingScale = ProgressBarTextures[0].Scale;

            StreakCountTextures = new List<TextureQuad>(9);
            for (int i = 0; i < 9; i++)
            {
                TextureQuad temp = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("AirStreak" + (i + 1).ToString()));
                temp.Translation = new Vector3(1060, 140, 0);
                temp.FixedScaleDelta = scaleMultStart;
                StreakCountTextures.Add(temp);
            }
        }


        public void Update(GameTime time, bool isInAir, Vector3 cloudPos, Cloud cloud, TinyWingsCamera cam)
        {
            LifeThisFrame = 0;

            // A mismatch means the player just took off or landed: restart the fill, keep the best
            // streak, and clear the MaxAirtimeOfX challenge progress built during the previous
            // stretch.
            if(isFilling != isInAir)
            {
                TimerTotalForBonus.Reset();
                ProgressBarIndex = 0;
                if (FillsInThisAir > mostAirThisRound)
                {
                    mostAirThisRound = FillsInThisAir;
                }
                FillsInThisAir = 0;
                Core.challengeManager.ClearProgressOnSpecificType(global::RainbowDataModel.ChallengeTypes.MaxAirtimeOfX);
            }
            isFilling = isInAir;
            if (isFilling)
            {
                TimerTotalForBonus.Update(time);

                // With Duration 1000 each band is 200 ms wide; Remaining 550 falls between 400 and
                // 600 and selects piece 2. At Remaining 0 no branch matches and the previous index
                // stays.
                if (TimerTotalForBonus.Remaining > TimerTotalForBonus.Duration * 0.8f)
                {
                    ProgressBarIndex = 0;
                }
                else if (TimerTotalForBonus.Remaining > TimerTotalForBonus.Duration * 0.6f)
                {
                    ProgressBarIndex = 1;
                }
                else if (TimerTotalForBonus.Remaining > TimerTotalForBonus.Duration * 0.4f)
                {
                    ProgressBarIndex = 2;
                }
                else if (TimerTotalForBonus.Remaining > TimerTotalForBonus.Duration * 0.2f)
                {
                    ProgressBarIndex = 3;
                }
                else if (TimerTotalForBonus.Remaining > 0)
                {
                    ProgressBarIndex = 4;
                }

                // A full fill restarts the timer at once, so the next fill begins in the same
                // frame. If a transfer is already running, its timer is not restarted.
                if (TimerTotalForBonus.IsDone)
                {
                    isTransferring = true;
                    TimerTotalForBonus.Reset();
                    ProgressBarIndex = 0;
                    FillsInThisAir++; //increase the amount of streaks in this air
                    LifeThisFrame = AmountOfLifePerFill;
                    Core.challengeManager.IncrimentChallenge(global::RainbowDataModel.ChallengeTypes.MaxAirtimeOfX, 1f);
                }
            }
            // Runs apart from isFilling, so a transfer started just before landing still finishes.
            if (isTransferring)
            {
                TimerDepositTransition.Update(time);

                // The fraction falls from 1 to 0 as the transition timer runs, so the piece starts
                // at PositionFixed and ends at cloudPos. Zero tangents ease it in and out, and at
                // 0.5 it sits exactly halfway.
                PositionTransitioning = Vector3.Hermite(cloudPos, Vector3.Zero, PositionFixed, Vector3.Zero, (float)TimerDepositTransition.Remaining / TimerDepositTransition.Duration);
                ProgressBarTextures[NumberOfProgressBarPieces - 1].Translation = PositionTransitioning;
                // Scale follows the same curve, from StartingScale down to 0.1 times it at the
                // cloud.
                ProgressBarTextures[NumberOfProgressBarPieces - 1].Scale = Vector2.Hermite(StartingScale * scaleMultEnd, Vector2.Zero, StartingScale, Vector2.Zero, (float)TimerDepositTransition.Remaining / TimerDepositTransition.Duration);

                if (TimerDepositTransition.IsDone)
                {
                    isTransferring = false;
                    TimerDepositTransition.Reset();
                    // Effect and sound fire once, when the piece arrives, using the cloud's
                    // position at that moment.
                    ParticleSystem.CreateSystem("AirMeterNom", new Vector3(cloud.Position.ToVector2(), 1f));
                    SoundManager.PlayPeopleEatSound();
                }
            }
        }


        public void Draw()
        {
            if (isFilling)
            {
                // Translation gives the rectangle's top-left and Scale its width and height in
                // pixels, so Scale acts as a size here, not a multiplier. SpriteBatch.Begin must
                // already have been called.
                Core.spriteBatch.Draw(ProgressBarTextures[ProgressBarIndex].Texture, new Rectangle((int)ProgressBarTextures[ProgressBarIndex].Translation.X, (int)ProgressBarTextures[ProgressBarIndex].Translation.Y, (int)ProgressBarTextures[ProgressBarIndex].Scale.X, (int)ProgressBarTextures[ProgressBarIndex].Scale.Y), ProgressBarTextures[ProgressBarIndex].Region.Value, Color.White);
                
                
                if (FillsInThisAir > 0)
                {
                    // Clamped to the nine badges: 3 fills shows index 2, and 12 fills still shows
                    // index 8.
                    int streakIndex = Math.Min(FillsInThisAir, StreakCountTextures.Count) - 1;
                    Core.spriteBatch.Draw(StreakCountTextures[streakIndex].Texture, new Rectangle((int)StreakCountTextures[streakIndex].Translation.X, (int)StreakCountTextures[streakIndex].Translation.Y, (int)StreakCountTextures[streakIndex].Scale.X, (int)StreakCountTextures[streakIndex].Scale.Y), StreakCountTextures[streakIndex].Region.Value, Color.White);
                }
            }
            if (isTransferring)
            {
                // Drawn whether or not the player is still airborne, so it can overlay the bar of
                // a new fill.
                Core.spriteBatch.Draw(ProgressBarTextures[NumberOfProgressBarPieces - 1].Texture, new Rectangle((int)ProgressBarTextures[NumberOfProgressBarPieces - 1].Translation.X, (int)ProgressBarTextures[NumberOfProgressBarPieces - 1].Translation.Y, (int)ProgressBarTextures[NumberOfProgressBarPieces - 1].Scale.X, (int)ProgressBarTextures[NumberOfProgressBarPieces - 1].Scale.Y), ProgressBarTextures[NumberOfProgressBarPieces - 1].Region.Value, Color.White);
            }
        }
    }
}
