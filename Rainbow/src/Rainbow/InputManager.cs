/*
 * Polls the gamepad of one chosen player and answers per-frame questions about its buttons and
 * left stick. Update moves the current state into the old slot and reads a fresh one, so it must
 * run once per frame before any query. The "just pressed" checks are true only on the frame where
 * a button or stick crosses from off to on between those two snapshots. GetControllingPlayerIndex
 * picks which pad Update reads. Mouse state backs a tap-on-rectangle check through TapCompleted
 * and TouchLocation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Rainbow
{
    public static class InputManager
    {
        //keyboard input

        private static KeyboardState CurrentKeyboardState;
        private static KeyboardState OldKeyboardState;

        //mouse input

        private static MouseState CurrentMouseState;
        private static MouseState OldMouseState;

        //touch input

        public static bool TapInProgress;

        public static bool TapHeldNow;

        /// <summary>
        /// Where the tap began; TapCompleted requires this point to lie inside the button's
        /// rectangle.
        /// </summary>
        public static Vector2 TapStartPos;

        /// <summary>
        /// Set by TapFinished from the mouse position on the frame the left button is released.
        /// </summary>
        public static Vector2 TapEndPos;
        //gamepad input

        private static GamePadState CurrentGamePadState;

        /// <summary>
        /// Holds the state from the previous Update; comparing it with the current state gives the
        /// edge checks below.
        /// </summary>
        private static GamePadState OldGamePadState;

        /// <summary>
        /// Update polls only this pad. It starts as player One and changes when
        /// GetControllingPlayerIndex finds a press.
        /// </summary>
        public static PlayerIndex controllingPlayer = PlayerIndex.One;

        /// <summary>
        /// Scans players One to Four, and the first pad with Start or A held wins. It returns
        /// true once a player is chosen so the caller can leave the title screen.
        /// </summary>
        public static bool GetControllingPlayerIndex()
        {
            // PlayerIndex.Four has value 3, so the loop checks indexes 0 to 3 in order, and the
            // lowest pad holding Start or A wins.
            for (int i = 0; i <= (int)PlayerIndex.Four; i++)
            {
                PlayerIndex index = (PlayerIndex)i;
                GamePadState state = GamePad.GetState(index);
                if (state.Buttons.Start == ButtonState.Pressed || GamePad.GetState(index).Buttons.A == ButtonState.Pressed)
                {
                    controllingPlayer = index;
                    //Set initial gamer
                    Core.gamer = Gamer.SignedInGamers[controllingPlayer];
                    SoundManager.PlayMenuSelect(false);
                    // When no gamer is signed in on that pad, the sign-in guide opens with one
                    // pane and without requiring online profiles. The method still returns true.
                    if (Core.gamer == null)
                        Guide.ShowSignIn(1, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for a single frame: the one where the pad was connected at the previous Update and
        /// no longer is.
        /// </summary>
        public static bool GetControllerDisconnected()
        {
            if (!CurrentGamePadState.IsConnected && OldGamePadState.IsConnected)
                return true;
            return false;
        }

        /// <summary>
        /// Calling this twice in one frame makes the old and current states equal, and then every
        /// edge check below returns false.
        /// </summary>
        public static void Update()
        {
            //gamepad input

            OldGamePadState = CurrentGamePadState;
            CurrentGamePadState = GamePad.GetState(controllingPlayer);

            
        }

        /// <summary>
        /// Reads only the current state, so this stays true on every frame A is held. IsDivingUp is
        /// its exact opposite and is true on every frame A is up.
        /// </summary>
        public static bool IsDivingDown()
        {
            if (CurrentGamePadState.IsButtonDown(Buttons.A))
                return true;
            return false;
        }
        public static bool IsDivingUp()
        {
            if (CurrentGamePadState.IsButtonUp(Buttons.A))
                return true;
            return false;
        }

        public static bool IsBackButtonPressed()
        {
            if (CurrentGamePadState.IsButtonDown(Buttons.Back) && OldGamePadState.IsButtonUp(Buttons.Back))
                return true;
            return false;
        }

        public static bool IsBButtonJustPressed()
        {
            if (CurrentGamePadState.IsButtonDown(Buttons.B) && OldGamePadState.IsButtonUp(Buttons.B))
                return true;
            return false;
        }

        public static bool IsAButtonJustPressed()
        {
            if (CurrentGamePadState.IsButtonDown(Buttons.A) && OldGamePadState.IsButtonUp(Buttons.A))
                return true;
            return false;
        }

        public static bool IsXButtonJustPressed()
        {
            if (CurrentGamePadState.IsButtonDown(Buttons.X) && OldGamePadState.IsButtonUp(Buttons.X))
                return true;
            return false;
        }
       
        public static bool IsYButtonJustPressed()
        {
           if (CurrentGamePadState.IsButtonDown(Buttons.Y) && OldGamePadState.IsButtonUp(Buttons.Y))
               return true;
           return false;
        }

        public static bool IsStartButtonJustPressed()
        {
            if (CurrentGamePadState.IsButtonDown(Buttons.Start) && OldGamePadState.IsButtonUp(Buttons.Start))
                return true;
            return false;
        }

        /// <summary>
        /// Fires once when the stick's X rises above 0.6 after being at or below it. With X at 0.5
        /// then 0.7 it returns true; on a following frame at 0.8 it returns false, until the stick
        /// drops back to 0.6 or less.
        /// </summary>
        public static bool IsRightOnLeftStickJustPressed()
        {
            GamePadThumbSticks sticks = CurrentGamePadState.ThumbSticks;
            if (sticks.Left.X > 0.6f)
                if (OldGamePadState.ThumbSticks.Left.X <= 0.6f)
                    return true;
            return false;
        }
        
        /// <summary>
        /// The held checks use the same 0.6 threshold but ignore the previous frame, so they are
        /// true on every frame past it.
        /// </summary>
        public static bool IsRightOnLeftStickHeld()
        {
            if (CurrentGamePadState.ThumbSticks.Left.X > 0.6f)
                return true;
            return false;
        }
        /// <summary>
        /// Mirrors the right-side edge check, with the threshold at -0.6 and the comparisons
        /// reversed.
        /// </summary>
        public static bool IsLeftOnLeftStickJustPressed()
        {
            GamePadThumbSticks sticks = CurrentGamePadState.ThumbSticks;
            if (sticks.Left.X < -0.6f)
                if (OldGamePadState.ThumbSticks.Left.X >= -0.6f)
                    return true;
            return false;
        }
       
        public static bool IsLeftOnLeftStickHeld()
        {
            if (CurrentGamePadState.ThumbSticks.Left.X < -0.6f)
                return true;
            return false;
        }
        
        /// <summary>
        /// Same edge rule as the horizontal checks, applied to the stick's Y axis.
        /// </summary>
        public static bool IsUpOnLeftStickJustPressed()
        {
            GamePadThumbSticks sticks = CurrentGamePadState.ThumbSticks;
            if (sticks.Left.Y > 0.6f)
                if (OldGamePadState.ThumbSticks.Left.Y <= 0.6f)
                    return true;
            return false;
        }
       
        public static bool IsUpOnLeftStickHeld()
        {
            if (CurrentGamePadState.ThumbSticks.Left.Y > 0.6f)
                return true;
            return false;
        }
        
        public static bool IsDownOnLeftStickJustPressed()
        {
            GamePadThumbSticks sticks = CurrentGamePadState.ThumbSticks;
            if (sticks.Left.Y < -0.6f)
                if (OldGamePadState.ThumbSticks.Left.Y >= -0.6f)
                    return true;
            return false;
        }

        public static bool IsDownOnLeftStickHeld()
        {
            if (CurrentGamePadState.ThumbSticks.Left.Y < -0.6f)
                return true;
            return false;
        }   

        /// <summary>
        /// Detects the left button being released on this frame after being down on the previous
        /// one. On that frame it records the end position and ends the tap.
        /// </summary>
        private static bool TapFinished()
        {
            if (CurrentMouseState.LeftButton == ButtonState.Released && OldMouseState.LeftButton == ButtonState.Pressed)
            {
                TapEndPos = TouchLocation();
                TapInProgress = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Because &amp;&amp; short-circuits, TapFinished runs only when a tap is in progress and
        /// started inside buttonHitBox. A release from a tap that began elsewhere leaves
        /// TapInProgress and TapEndPos unchanged. A tap counts only if it both starts and ends
        /// inside the rectangle.
        /// </summary>
        public static bool TapCompleted(Rectangle buttonHitBox)
        {
            if (TapInProgress && buttonHitBox.Contains((int)TapStartPos.X, (int)TapStartPos.Y) && TapFinished())
                if (buttonHitBox.Contains((int)TapEndPos.X, (int)TapEndPos.Y))
                    return true;
            return false;
        }

        /// <summary>
        /// Screen coordinates taken from the current mouse snapshot.
        /// </summary>
        public static Vector2 TouchLocation()
        {
            return new Vector2(CurrentMouseState.X, CurrentMouseState.Y);
        }
    }
}
