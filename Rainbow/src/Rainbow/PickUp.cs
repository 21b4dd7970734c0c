/*
 * A collectible game object that is built from a PickUpTemplate through a shared prototype
 * factory, then drawn, pulled toward a collector and consumed. TriggerCollection creates the
 * collection timer, and Update advances it while collection is under way. CollectPickUp, called
 * with the collector's position, eases the object toward that point on each call. Once the timer
 * is done, PickedUp hides the object, spawns its particle system and plays a sound. Render draws
 * the sprite only until the pickup has been picked up.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Firewood;
using RainbowDataModel;

namespace Rainbow
{
    public class PickUp : GameObject, ITemplated<PickUp, PickUpTemplate>, Firewood.ICloneable
    {
        public int life;

        public bool isPickedUp;

        public bool isGettingCollected;

        public bool isGettingAngelCollected;
        public int indexOfCollectingAngel;

        /// <summary>
        /// Created only by TriggerCollection. CollectPickUp reads it, so CollectPickUp must not be
        /// called before a collection is triggered.
        /// </summary>
        private GameTimer collectionTimer;

        public GameTimer oilSlickSmokeTimer;

        public int offsetFromGround;

        public float pickUpDistance;

        public string particleSysName;

        public int frequency;

        private string key;

        /// <summary>
        /// One factory shared by every PickUp, typed to build instances from PickUpTemplate.
        /// </summary>
        public static PersistentPrototypeFactory<PickUp, PickUpTemplate> factory = new PersistentPrototypeFactory<PickUp, PickUpTemplate>();

        public override void Update(GameTime gameTime)
        {
            if (isGettingCollected)
            {
                collectionTimer.Update(gameTime);
            }
        }

        public override void Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            if (!isPickedUp)
            {
                Sprite.Rotation = Rotation;
                Sprite.Translation = Position;
                Sprite.Render(device, effect);
            }
        }


        /// <summary>
        /// Marks the pickup as consumed, which stops Render from drawing it. The particle system
        /// spawns with X raised by 10 and Y lowered by 5 from the pickup's position.
        /// </summary>
        public void PickedUp()
        {
            this.isPickedUp = true;
            Vector3 peoplePosition = this.Position;
            peoplePosition.X += 10;
            peoplePosition.Y -= 5;
            ParticleSystem.CreateSystem(particleSysName,peoplePosition);
            SoundManager.PlayPeopleEatSound();
        }

        public void SetDir(Vector3 direction)
        {
            // Normalizing first means only the direction, not the length, feeds the angle. A
            // quarter turn is then subtracted from the angle measured from +X.
            direction.Normalize();
            
            this.Rotation = Vector3.Right.GetAngleBetween(direction) - MathHelper.PiOver2; 
            Sprite.Rotation = Rotation;
        }

        public void CollectPickUp(Vector3 destination, bool isTornadoTown,bool isInAir)
        {
            if (isTornadoTown)
            {
                // Hermite with zero tangents blends from destination at amount 0 to the current
                // position at amount 1, where amount is the fraction of the timer still left.
                // Feeding Position back in on each call makes the pickup close in on destination
                // and land on it when the fraction reaches 0.
                this.Position = Vector3.Hermite(destination, Vector3.Zero, this.Position, Vector3.Zero, (float)collectionTimer.Remaining / (float)collectionTimer.Duration);
                // In the air the pickup also sways sideways by up to 5 units, following the sine
                // of its height.
                if (isInAir)
                    this.Position += Vector3.Left * (float)Math.Sin(this.Position.Y) * 5;
            }
            else
            {
                this.Position = Vector3.Hermite(destination, Vector3.Zero, this.Position, Vector3.Zero, (float)collectionTimer.Remaining / (float)collectionTimer.Duration);
            }

            if (this.collectionTimer.IsDone)
            {
                PickedUp();
            }       
        }

        /// <summary>
        /// howFast becomes the timer duration, so a smaller value finishes collection sooner.
        /// </summary>
        public void TriggerCollection(int howFast)
        {
            this.isGettingCollected = true;
            this.collectionTimer = new GameTimer();
            this.collectionTimer.Duration = howFast;
        }


        /// <summary>
        /// MemberwiseClone leaves reference fields shared, so the clone and the original use the
        /// same collectionTimer and oilSlickSmokeTimer objects. Only Animation and Sprite get their
        /// own clones.
        /// </summary>
        public object Clone()
        {
            // Make a shallow copy
            PickUp p = (PickUp)this.MemberwiseClone();

            // Clone the child animation, sprite and objects
            p.Animation = this.Animation != null ? (Animation)this.Animation.Clone() : null;
            p.Sprite = this.Sprite != null ? (TextureQuad)this.Sprite.Clone() : null;
            
            return p;
        }

        public PickUpTemplate ToTemplate(string key)
        {
            // Only the template-to-instance direction is supported.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the sprite from the texture region named in the template and copies life,
        /// particle system name, ground offset and pick-up distance. The new instance starts with
        /// its collected and picked-up flags false.
        /// </summary>
        public PickUp FromTemplate( ContentManager content, PickUpTemplate template)
        {

            PickUp p = new PickUp();
            p.Sprite = Firewood.TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionName));
            p.Sprite.FixedScale = template.size;

            p.life = template.life;
            p.particleSysName = template.ParticleSystemName;
            p.offsetFromGround = template.offsetFromGround;
            p.pickUpDistance = template.pickUpDistance;

            p.oilSlickSmokeTimer = new GameTimer();
            p.oilSlickSmokeTimer.Duration = 900; // particles

            // save the key this instance was constructed from
            p.key = template.Key;

            return p;
        }

        public string Key { get { return key; } }

    }
}
