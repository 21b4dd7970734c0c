using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace Firewood
{
    /// <summary>
    /// Represents the smallest form of a particle. 
    /// This class will stay alive as long as it sees fit.
    /// </summary>
    [XmlInclude(typeof(float))]
    [XmlInclude(typeof(Vector3))]
    [XmlInclude(typeof(Color))]
    public class Particle : ICloneable
    {
        private TextureQuad sprite;

        /// <summary>
        /// Gets the color of the particle during the current frame.
        /// </summary>
        [XmlIgnore]
        public Color CurrentColor { get; private set; }
        /// <summary>
        /// Gets the rotation of the particle during the current frame.
        /// </summary>
        [XmlIgnore]
        public float CurrentRotation { get; private set; }
        /// <summary>
        /// Gets the depth of the particle during the current frame.
        /// </summary>
        [XmlIgnore]
        public float CurrentDepth { get; private set; }
        /// <summary>
        /// Gets the scale of the particle during the current frame.
        /// </summary>
        [XmlIgnore]
        public Vector3 CurrentScale { get; private set; }

        /// <summary>
        /// Generates a new instantiation of the Particle object.
        /// </summary>
        /// <param name="accel">The initial acceleration of the particle.</param>
        /// <param name="vel">The velocity of the particle.</param>
        /// <param name="pos">The position of the particle.</param>
        /// <param name="duration">The amount of milliseconds the particle will survive.</param>
        /// <param name="startColor">The starting color of the particle.</param>
        /// <param name="endColor">The ending color of the particle.</param>
        /// <param name="startRotation">The starting rotation of the particle.</param>
        /// <param name="endRotation">The ending rotation of the particle.</param>
        /// <param name="startDepth">The starting depth of the particle.</param>
        /// <param name="endDepth">The ending depth of the particle.</param>
        /// <param name="startScale">The starting scale of the particle.</param>
        /// <param name="endScale">The ending scale of the particle.</param>
        /// <param name="sprite">The TextureQuad to be drawn.</param>
        public Particle(Vector3 accel, Vector3 vel, Vector3 pos, int duration,
            Color startColor, Color endColor, 
            float startRotation, float endRotation,
            float startDepth, float endDepth,
            Vector3 startScale, Vector3 endScale,
            TextureQuad sprite)

        {
            this.Accel = accel;
            this.Vel = vel;
            this.Pos = pos;

            this.Age = new GameTimer()
            {
                Duration = duration
            };

            this.Color = new RangeColor(startColor, endColor);
            this.Rotation = new RangeFloat(startRotation, endRotation);
            this.Depth = new RangeFloat(startDepth, endDepth);
            this.Scale = new RangeVector3(startScale, endScale);

            this.sprite = sprite;
        }

        /// <summary>
        /// Gets or sets the acceleration.
        /// </summary>
        public Vector3 Accel { get; set; }
        /// <summary>
        /// Gets or sets the velocity.
        /// </summary>
        public Vector3 Vel { get; set; }
        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        public Vector3 Pos { get; set; }

        /// <summary>
        /// Gets or sets how long the particle survives and its remaining lifespan.
        /// </summary>
        public GameTimer Age { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        public RangeColor Color { get; set; }
        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        public RangeFloat Rotation { get; set; }
        /// <summary>
        /// Gets or sets the depth.
        /// </summary>
        public RangeFloat Depth { get; set; }
        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        public RangeVector3 Scale { get; set; }

        /// <summary>
        /// Routine called every frame.
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            Age.Update(gameTime);
            // Fraction of life used so far, 0 at spawn rising toward 1; with Duration 2000 and
            // Remaining 500 it is 0.75. A Duration of zero makes this divide by zero.
            var percentLifespan = 1f - (float)Age.Remaining / (float)Age.Duration;

            // Every Current value is interpolated from the same fraction, so colour, depth, turn
            // and scale all reach their end values together.
            CurrentColor = Color.Lerp(percentLifespan);
            CurrentDepth = Depth.Lerp(percentLifespan);
            CurrentRotation = Rotation.Lerp(percentLifespan);
            CurrentScale = Scale.Lerp(percentLifespan);

            // Velocity is stepped before position, so the acceleration of this frame already moves
            // the particle this frame. Elapsed milliseconds are turned into seconds, so Accel and
            // Vel are per second.
            Vel = Vel + Accel * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000d);
            Pos = Pos + Vel * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000d);
        }

        /// <summary>
        /// Routine called to draw the particle.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="effect"></param>
        public void Draw(GraphicsDevice device, BasicEffect effect)
        {
            // A sprite with a region is scaled up to the region size in pixels; without a region
            // the base size is one unit.
            var scale = (sprite.Region.HasValue ? new Vector2(sprite.Region.Value.Width, sprite.Region.Value.Height) : Vector2.One);

            sprite.Scale = scale * new Vector2(CurrentScale.X, CurrentScale.Y);
            sprite.Rotation = CurrentRotation;
            sprite.Translation = Pos;
            sprite.Tint = CurrentColor.ToVector3();
            // Alpha is mapped from 0..255 to 0..1; the tint above carries only the RGB channels.
            sprite.Opacity = CurrentColor.A / 255f;

            sprite.Render(device, effect);
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <returns>A Particle object with the xml properties set.</returns>
        public object Clone()
        {
            // MemberwiseClone shares the reference-type members, so the timer and every range are
            // cloned one by one to give the copy its own lifetime and fades. The sprite stays
            // shared, and Draw writes into it.
            Particle result = (Particle)this.MemberwiseClone();

            result.Age = (GameTimer)Age.Clone();
            result.Color = (RangeColor)Color.Clone();
            result.Rotation = (RangeFloat)Rotation.Clone();
            result.Scale = (RangeVector3)Scale.Clone();
            result.Depth = (RangeFloat)Depth.Clone();

            return result;
        }
    }

}
