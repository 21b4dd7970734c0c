/*
 * Animates a templated menu button and keeps its drawn rectangle and touch area identical.
 * FromTemplate builds a button hidden at scale 0; UpdateTransitionIn, called each frame, waits out
 * the transition timer, optionally plays a short wobble, then grows the button to 1.1 while a held
 * touch lies inside it. Every scale change rebuilds hitBox around the button's centre from the
 * sprite size and scale, and Draw paints the texture into that rectangle. UpdateTransitionOut
 * hides the button and rewinds the timers and wobble so the next transition plays again.
 */
using System;
using System.Linq;
using Firewood;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RainbowDataModel;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;

namespace Rainbow
{
    public class UIButton : GameObject, ITemplated<UIButton, UIButtonTemplate>, Firewood.ICloneable
    {

        #region Private Variables

        private Vector3 outPos;
        private Vector3 inPos;
        /// <summary>
        /// Both the drawn rectangle and the touch area, in the units of Sprite.Scale.
        /// </summary>
        public Rectangle hitBox;
        private float scale;
        private bool bounceIn;
        private bool notSquishable;
        public GameTimer transitionTimer;
        private GameTimer bounceTimer;
        private GameTimer bounceTimerSmall;
        /// <summary>
        /// Tangent for the wobble curve: starts at 0.3 and drops by 0.25 after each 170 ms half of
        /// the 340 ms bounce.
        /// </summary>
        private float tangentForBounce;
        #endregion

        #region Clone

        public object Clone()
        {
            // A shallow copy: reference-typed fields point to the same objects in the clone and
            // the original.
            return this.MemberwiseClone();
        }
        #endregion

        #region Update

        public void UpdateTransitionIn(GameTime time)
        {
            transitionTimer.Update(time);

            if (transitionTimer.IsDone)
            {
                if (bounceIn)
                {
                    bounceTimer.Update(time);
                    bounceTimerSmall.Update(time);

                    if (!bounceTimer.IsDone)
                    {
                        // Hermite from 1 to 1 with equal tangents t gives 1 + t*s(2s-1)(s-1) at
                        // progress s: with t 0.3 the scale rises to about 1.028 at s 0.25 and dips
                        // to about 0.972 at s 0.75, and the second half repeats with t 0.05.
                        scale = MathHelper.Hermite(1f, tangentForBounce, 1f, tangentForBounce, 1f - ((float)bounceTimerSmall.Remaining / (float)bounceTimerSmall.Duration));

                        if (bounceTimerSmall.IsDone)
                        {
                            bounceTimerSmall.Reset();
                            tangentForBounce -= 0.25f;
                        }
                    }
                    else
                    {
                        // The touch test uses the hit box from the previous frame, so an enlarged
                        // button stays enlarged while the touch stays in its grown area.
                        if (!notSquishable && InputManager.TapHeldNow && (hitBox.Contains((int)InputManager.TouchLocation().X, (int)InputManager.TouchLocation().Y)))
                        {
                            scale = 1.1f;
                        }
                        else
                        {
                            scale = 1f;
                        }
                    }
                }
                else if (!notSquishable && InputManager.TapHeldNow && (hitBox.Contains((int)InputManager.TouchLocation().X, (int)InputManager.TouchLocation().Y)))
                {
                    scale = 1.1f;
                }
                else
                {
                    scale = 1f;
                }
                    
                //This is to make sure if the button is squishable, that it remains inside of the button when scaling up and down and doesn't change position.

                float xScaleAdjust = Sprite.Scale.X - (Sprite.Scale.X * scale);
                float yScaleAdjust = Sprite.Scale.Y - (Sprite.Scale.Y * scale);

                // Grows the rectangle by the same amount at both ends. At width 100 and scale 1.1
                // the adjust is -10, giving x-5 and width 110, so the drawn rectangle is also the
                // hit area.
                hitBox = new Rectangle((int)(inPos.X + xScaleAdjust / 2), (int)(inPos.Y + yScaleAdjust / 2), (int)(Sprite.Scale.X - xScaleAdjust), (int)(Sprite.Scale.Y - yScaleAdjust));
            }
        }

        public void UpdateTransitionOut()
        {
            transitionTimer.Reset();
            bounceTimer.Reset();
            bounceTimerSmall.Reset();

            // Matches the value FromTemplate sets, so the next bounce starts with the same wobble.
            tangentForBounce = 0.3f;

            // Scale 0 hides the button in Draw, and the hit box shrinks to nothing at the
            // button's centre.
            scale = 0f;

            float xScaleAdjust = Sprite.Scale.X - (Sprite.Scale.X * scale);
            float yScaleAdjust = Sprite.Scale.Y - (Sprite.Scale.Y * scale);

            hitBox = new Rectangle((int)(inPos.X + xScaleAdjust / 2), (int)(inPos.Y + yScaleAdjust / 2), (int)(Sprite.Scale.X - xScaleAdjust), (int)(Sprite.Scale.Y - yScaleAdjust));
        }
        #endregion

        #region Draw
        public void Draw()
        {
            if (scale > 0f)
            {
                // Region is read with .Value, which throws if the sprite has no region set.
                Core.spriteBatch.Draw(this.Sprite.Texture, hitBox,
                            this.Sprite.Region.Value, Color.White,
                            0, Vector2.Zero, SpriteEffects.None, GameParams.Active.UIDepth);
            }
        }
        #endregion

        #region Template

        public UIButtonTemplate ToTemplate(string key)
        {
            throw new NotSupportedException();
        }


        public UIButton FromTemplate(ContentManager content, UIButtonTemplate template)
        {
            UIButton button = new UIButton();

            button.Sprite= TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionName));

            button.Sprite.FixedScaleDelta = template.size;
            button.outPos = new Vector3(template.outPos.X, template.outPos.Y, template.outPos.Z);

            button.inPos = new Vector3(template.inPos.X, template.inPos.Y, template.inPos.Z);
            button.Position = button.inPos;

            // The first hit box is the unscaled sprite at inPos; nothing is drawn from it while
            // scale stays 0 until the transition timer finishes.
            button.hitBox = new Rectangle((int)template.inPos.X, (int)template.inPos.Y, (int)button.Sprite.Scale.X, (int)button.Sprite.Scale.Y);

            button.transitionTimer = new GameTimer();
            button.transitionTimer.Duration = template.transitionTime;

            button.bounceTimer = new GameTimer();
            button.bounceTimer.Duration = 340;

            button.bounceTimerSmall = new GameTimer();
            button.bounceTimerSmall.Duration = 170;

            button.scale = 0f;
            button.tangentForBounce = 0.3f;
            button.bounceIn = template.bounceIn;
            button.notSquishable = template.notSquishable;

            button.key = template.Key;

            return button;
        }

        public static PersistentPrototypeFactory<UIButton, UIButtonTemplate> factory = new
        PersistentPrototypeFactory<UIButton, UIButtonTemplate>();


        #region ITemplated

        string key;
        public string Key { get { return key; } }

        #endregion ITemplated
        #endregion

    }
}
