using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Firewood
{
    /// <summary>
    /// This class is design to display animations from their respective sprite sheets.
    /// </summary>
    public class Animation : ICloneable
    {
        /// <summary>
        /// Index of the frame on show; frames run left to right, then row by row through the sheet.
        /// </summary>
        private int currentFrame;
        private int framesPerLine;
        private Rectangle rectangle;

        /// <summary>
        /// Gets the number of frames this animation has.
        /// </summary>
        public int NumFrames { get; private set; }
        private GameTimer nextFrameTimer = new GameTimer();

        /// <summary>
        /// Generates a new instantiation of the object.
        /// </summary>
        /// <param name="name">The name of the animation.</param>
        /// <param name="tex">The Texture2D that contains all frames.</param>
        /// <param name="framesPerLine">The number of frames that are per horizontal line in the Texture2D.</param>
        /// <param name="numFrames">The number of frames that are in the animation.</param>
        /// <param name="frameWidth">The size of each frame along the horizontal axis.</param>
        /// <param name="frameHeight">The size of each frame along the vertical axis.</param>
        /// <param name="frameSpeed">How long each frame is displayed.</param>
        public Animation(string name, Texture2D tex, int framesPerLine, int numFrames, int frameWidth, int frameHeight, int frameSpeed)
        {
            this.Name = name;
            this.Tex = tex;

            this.framesPerLine = framesPerLine;
            this.NumFrames = numFrames;

            this.rectangle.Width = frameWidth;
            this.rectangle.Height = frameHeight;

            this.rectangle.X = 0;
            this.rectangle.Y = 0;

            this.nextFrameTimer.Duration = frameSpeed;
            this.Reset();
        }

        /// <summary>
        /// Gets the Texture2D that contains all frames.
        /// </summary>
        public Texture2D Tex { get; private set; }
        /// <summary>
        /// Gets or sets the scale for when the GetSprite method is called.
        /// </summary>
        public Vector2 Scale { get; set; }

        /// <summary>
        /// Gets the length of each frame.
        /// </summary>
        public int FrameDuration
        {
            get { return nextFrameTimer.Duration; }
            set { nextFrameTimer.Duration = value; }
        }
        /// <summary>
        /// Gets the Source Rectangle for this animation.
        /// </summary>
        public Rectangle DrawRectangle
        {
            get { return rectangle; }
        }

        /// <summary>
        /// Gets or sets the name of the animation.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets if the animation has finished.
        /// </summary>
        public bool IsFinished { get; set; }

        /// <summary>
        /// Routine called every frame.
        /// </summary>
        /// <param name="gameTime">The GameTime object passed in from the Game object.</param>
        public void Update(GameTime gameTime)
        {
            // A frame only advances when the timer reports that its duration has run out; the
            // timer is then restarted.
            if (nextFrameTimer.Update(gameTime))
            {
                currentFrame++;

                // Past the last frame the animation wraps to frame 0 and stays marked finished
                // until Reset, so it loops while still signalling the end.
                if (currentFrame == NumFrames)
                {
                    currentFrame = 0;
                    IsFinished = true;
                }

                // With framesPerLine 4 and 64 pixel frames, frame 6 sits in column 2 and row 1, at
                // source X 128 and Y 64.
                rectangle.X = (currentFrame % framesPerLine) * rectangle.Width;
                rectangle.Y = (currentFrame / framesPerLine) * rectangle.Height;

                nextFrameTimer.Reset();
            }
        }

        /// <summary>
        /// Resets the animation.
        /// </summary>
        public void Reset()
        {
            // The index and the source rectangle both go back to frame 0.
            currentFrame = 0;
            rectangle.X = 0;
            rectangle.Y = 0;

            nextFrameTimer.Reset();

            IsFinished = false;
        }

        /// <summary>
        /// Generates a the TextureQuad representation of this Animation.
        /// </summary>
        /// <returns>The TextureQuad representation of this Animation.</returns>
        public TextureQuad GetSprite()
        {
            // Each call makes a new quad from the current source rectangle, so a quad made earlier
            // never follows the animation.
            return new TextureQuad(this.Tex, this.DrawRectangle) 
            {
                Scale = this.Scale
            };
        }

        /// <summary>
        /// Copies this object creating a direct replica.
        /// </summary>
        /// <returns>A direct replica of the object as an Animation.</returns>
        public object Clone()
        {
            // The timer is cloned so copies step their frames apart; the texture stays shared.
            Animation result = (Animation)this.MemberwiseClone();
            result.nextFrameTimer = (nextFrameTimer != null ? (GameTimer)nextFrameTimer.Clone() : null);
            return result;
        }

        /// <summary>
        /// Holds the prototypes for all animations.
        /// </summary>
        public static PrototypeFactory<Animation> factory = new PrototypeFactory<Animation>();
    }
}
