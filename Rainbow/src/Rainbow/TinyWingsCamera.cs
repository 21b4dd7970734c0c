using System;
using Firewood;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rainbow
{
    /// <summary>
    /// A follow camera that pulls back as the cloud climbs above the hills, keeping the cloud at
    /// the same place on screen.
    /// </summary>
    public class TinyWingsCamera : SimpleCamera
    {
        private float currentRestHeight;
        private Vector3 startPos;

        public TinyWingsCamera() :
            base()
        {
            // NaN marks "no rest height yet", so the first update snaps straight to the hill.
            currentRestHeight = float.NaN;
            startPos = Vector3.Right * -60.0f + Vector3.Up * 50.0f + Vector3.Backward * 385.0f;
        }

        public void update(GameTime time, Cloud cloud, float hillYPos)
        {
            Vector3 offsetPos = Vector3.Zero;

            float rawRestHeight = hillYPos;

            // If no initial rest height, just set to the rest height of the hill.
            if (float.IsNaN(currentRestHeight))
            {
                currentRestHeight = rawRestHeight;
            }
            else if (Math.Abs(rawRestHeight - currentRestHeight) > float.Epsilon)
            {
                float deltaRestHeight = (rawRestHeight - currentRestHeight);

                // When flying mostly-flat, the rest height may be far ahead of us.
                // This will cause extreme upwards movement as the rest height approaches the camera, so smooth this out.
                currentRestHeight = currentRestHeight + ((deltaRestHeight * 0.99f) * time.ElapsedGameTime.Milliseconds / 600.0f);

                // Snaps to the target once within 1 unit so the ease does not keep creeping toward
                // it.
                if (Math.Abs(rawRestHeight - currentRestHeight) < 1.0f)
                {
                    currentRestHeight = rawRestHeight;
                }
            }

            float minCloudHeight = GameParams.Active.CamMinCloudHeight;
            float maxCloudHeight = GameParams.Active.CamMaxCloudHeight;

            // Height above the rest is clamped to the configured range, which limits the zoom.
            float distanceFromRest = Math.Min(Math.Max(cloud.Position.Y - currentRestHeight, minCloudHeight), maxCloudHeight);

            // Boilerplate fovy formula, aim for the cloud to be roughly around the right area of the screen.
            offsetPos.Z = distanceFromRest / (1.4078641f * Core.ProjInfo.TanHalfViewAngle);

            // Shift the camera above the hill/cloud, correct height offset to keep camera distance and angle the same

            offsetPos.Y = offsetPos.Z * Core.ProjInfo.TanHalfViewAngle;

            // Then shift to the right, properly scale so that the cloud is at the same position on the screen at all heights.
            // The factor of 1/2 * aspect_ratio * tan(fov * 0.5) comes from the similar triangles of the camera field of view.
            float fieldOfViewWidth = 2 * offsetPos.Y * Core.ProjInfo.AspectRatio;

            // Fit the cloud to a certain 'X' on the screen, scaled with height; really rough stuff.
            offsetPos.X = 0.23606797f * fieldOfViewWidth;

            // Calculate position
            Position = Vector3.Right * (cloud.Position.X + offsetPos.X) +
                       Vector3.Up * (currentRestHeight + offsetPos.Y) + 
                       Vector3.Backward * offsetPos.Z;

            // Focus always the y coordinate of the rest height.
            Focus = new Vector3(Position.X, Position.Y, 0.0f);
        }

        public void updateLevelIntro()
        {
            Position = startPos;
            Focus = new Vector3(Position.X, Position.Y, 0.0f);
        }

        public void updateLevelIntroTransition(float percentThroughTransition)
        {
            // Each call moves from startPos toward the current Position, so the caller must set
            // Position with update first.
            Position = Vector3.Hermite(startPos, (Position - startPos) * 0.5f, Position, Vector3.Zero, percentThroughTransition);
            Focus = new Vector3(Position.X, Position.Y, 0.0f);
        }
    }
}
