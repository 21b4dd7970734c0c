/*
 * Animates an angel sprite around a moving cloud through phases chosen by boolean flags: it eases
 * in from 200 units above the cloud, drifts between two points beside it, flies out to a pickup
 * position, then returns to the cloud and drifts again. Load must run first to create the timers
 * and sprite; ActivateAngel starts the sequence and SetAngelToGrabMode starts a grab. Each Update
 * call runs one phase, easing with Vector3.Hermite by a timer's Remaining over its Duration, and
 * resets that timer when the phase ends so the next phase starts from a full timer.
 */
using Microsoft.Xna.Framework;
using Firewood;
using Microsoft.Xna.Framework.Graphics;

namespace Rainbow
{
    public class AngelPowerUp
    {
        #region Private Variables

        private TextureQuad Sprite;
        public GameTimer TimerToGrab;
        public GameTimer TimerWaitInterval;
        private GameTimer TransitionTimer;
        /// <summary>
        /// Drift points relative to the cloud; the wait phase moves between them and re-rolls the X
        /// of the one it just left to a value from -30 to 29, so the path changes every leg.
        /// </summary>
        private Vector3 Position1;
        private Vector3 Position2;
        /// <summary>
        /// Starts as an offset 200 below the cloud, but the entry phase in Update overwrites it
        /// with an absolute point 200 above the cloud.
        /// </summary>
        private Vector3 OffscreenPos;
        private Vector3 TargetPosForPickUp;
        private Vector3 StartingPosForPickUp;
        public bool isActive;
        private bool isGoingOutToGrab;
        private bool isTransitioningIn;
        private bool isTransitioningBackToWaiting;
        public bool isWaitingForPickUp;
        private bool isOrbitUp;
        public bool isBringingPickUpHome;

        #endregion

        public void Load()
        {
            TimerToGrab = new GameTimer(); 
            TimerToGrab.Duration = 500;

            TimerWaitInterval = new GameTimer();
            // Next's upper bound is exclusive, so this is 100 to 299; the wait phase restarts this
            // timer each time it finishes.
            TimerWaitInterval.Duration = RandManager.rand.Next(100, 300);

            TransitionTimer = new GameTimer();
            TransitionTimer.Duration = 1000;
            
            Position1 = new Vector3(30f, 30f, 0);
            Position2 = new Vector3(-30f, -30f, 0);
            OffscreenPos = new Vector3(0f, -200f, 0f);

            isGoingOutToGrab = false;
            isWaitingForPickUp = false;
            isTransitioningIn = false;
            isOrbitUp = false;
            isActive = false;
            isTransitioningBackToWaiting = false;
            isBringingPickUpHome = false;

            Sprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("angel"));
            Sprite.Translation = OffscreenPos;
            Sprite.FixedScale = 10;
        }

        public void ActivateAngel(Vector3 cloudPos)
        {
            isActive = true;
            Sprite.Translation = cloudPos + OffscreenPos;
            isGoingOutToGrab = false;
            isWaitingForPickUp = false;
            isTransitioningIn = true;
            isOrbitUp = false;

            TimerToGrab.Reset();
            TimerWaitInterval.Reset();
            TransitionTimer.Reset();
        }
        /// <summary>
        /// Clears the drift flag because Update checks it before the grab flag; the entry and
        /// return flags are left as they are and, being checked first, run to their end before the
        /// grab starts.
        /// </summary>
        public void SetAngelToGrabMode(Vector3 pickUpPos)
        {
            isGoingOutToGrab = true;
            isWaitingForPickUp = false;
            isBringingPickUpHome = false;

            TimerToGrab.Reset();
            TransitionTimer.Reset();

            TargetPosForPickUp = pickUpPos;
            StartingPosForPickUp = Sprite.Translation;
        }

        /// <summary>
        /// Only the first set flag, in the order entry, return, drift, grab, is acted on; when none
        /// is set the last branch eases toward the cloud, which is also what runs after a grab
        /// finishes.
        /// </summary>
        public void Update(GameTime time, Vector3 cloudPos)
        {
            if(isTransitioningIn)
            {
                TransitionTimer.Update(time);
                OffscreenPos = cloudPos;
                OffscreenPos.Y = OffscreenPos.Y + 200f;
                // Hermite returns its first point at amount 0 and its second at 1, so as Remaining
                // falls toward 0 the sprite moves from above the cloud to cloudPos + Position1,
                // and both ends follow the cloud each frame.
                Sprite.Translation = Vector3.Hermite(cloudPos + Position1,Vector3.Zero, OffscreenPos, Vector3.Zero, ((float)TransitionTimer.Remaining / (float)TransitionTimer.Duration));

                if(TransitionTimer.IsDone)
                {
                   isTransitioningIn = false;
                   isWaitingForPickUp = true;
                   TransitionTimer.Reset();
                }
            }
            else if(isTransitioningBackToWaiting)
            {
                TransitionTimer.Update(time);
                Sprite.Translation = Vector3.Hermite(cloudPos + Position1, Vector3.Zero, cloudPos, Vector3.Zero, ((float)TransitionTimer.Remaining / (float)TransitionTimer.Duration));
                if(TransitionTimer.IsDone)
                {
                    isTransitioningBackToWaiting = false;
                    isWaitingForPickUp = true;
                    TransitionTimer.Reset();

                }
            }
            else if(isWaitingForPickUp)
            {
                TransitionTimer.Update(time);

                //reset interval wait time if it's elapsed
                if(TimerWaitInterval.IsDone)
                {
                    TimerWaitInterval.Reset();
                }
                TimerWaitInterval.Update(time);

                if(isOrbitUp)
                {
                    Sprite.Translation = Vector3.Hermite(cloudPos + Position1, Vector3.Zero, cloudPos + Position2, Vector3.Zero, ((float)TransitionTimer.Remaining / (float)TransitionTimer.Duration));
                }
                else
                {
                    Sprite.Translation = Vector3.Hermite(cloudPos + Position2, Vector3.Zero, cloudPos + Position1, Vector3.Zero, ((float)TransitionTimer.Remaining / (float)TransitionTimer.Duration));
                }

                if(TransitionTimer.IsDone)
                {
                    TransitionTimer.Reset();
                    
                    // When isOrbitUp the leg ran from Position2 to Position1, so re-rolling
                    // Position2 moves only the point the sprite has left and causes no jump.
                    if(isOrbitUp)
                    {
                        Position2.X = RandManager.rand.Next(-30,30);
                    }
                    else
                    {
                        Position1.X = RandManager.rand.Next(-30, 30);
                    }

                    isOrbitUp = !isOrbitUp;
                }
            }
            else if(isGoingOutToGrab)
            {
                TimerToGrab.Update(time);
                Sprite.Translation = Vector3.Hermite(TargetPosForPickUp, Vector3.Zero, StartingPosForPickUp, Vector3.Zero, ((float)TimerToGrab.Remaining / (float)TimerToGrab.Duration));

                if (TimerToGrab.IsDone)
                {
                    isGoingOutToGrab = false;
                    isBringingPickUpHome = true;
                    TimerToGrab.Reset();
                }
            }
            else
            {
                TimerToGrab.Update(time);
                // Using the current translation as the far point makes each frame ease from
                // wherever the sprite now is toward the cloud, over the 500 ms grab timer.
                Sprite.Translation = Vector3.Hermite(cloudPos, Vector3.Zero, Sprite.Translation, Vector3.Zero, ((float)TimerToGrab.Remaining / (float)TimerToGrab.Duration));
                if (TimerToGrab.IsDone)
                {
                    // isBringingPickUpHome stays true here; only SetAngelToGrabMode clears it.
                    isTransitioningBackToWaiting = true;
                    isOrbitUp = false;
                    TimerToGrab.Reset();
                }
            }
        }

        public void Render(GraphicsDevice device, BasicEffect effect)
        {
            Sprite.Render(device, effect);
        }
    }
}
