using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Firewood
{
    /// <summary>
    /// Represents a line segment.
    /// </summary>
    public struct RaySegment
    {
        /// <summary>
        /// Ray is a unit direction and Length the distance along it; the single point constructor
        /// leaves both at zero.
        /// </summary>
        public Vector2 Start, Ray;
        public float Length;

        /// <summary>
        /// Generates a new instantiation of the object.
        /// </summary>
        /// <param name="start">The first point.</param>
        public RaySegment(Vector2 start)
        {
            this.Start = start;
            this.Ray = Vector2.Zero;
            this.Length = 0;
        }

        /// <summary>
        /// Generates a new instantiation of the object.
        /// </summary>
        /// <param name="start">The first point.</param>
        /// <param name="end">The last point.</param>
        public RaySegment(Vector2 start, Vector2 end)
        {
            this.Start = start;
            Vector2 temp = end - start;
            this.Length = temp.Length();
            // When start equals end the difference has zero length, so Normalize gives a
            // non-finite Ray.
            temp.Normalize();
            this.Ray = temp;
        }

        /// <summary>
        /// Gets the position of a distance along the segment.
        /// </summary>
        /// <param name="distAlongSegment">The distance to find the position at</param>
        /// <returns>A Vector2 representing the position along the segment.</returns>
        public Vector2 GetPosition(float distAlongSegment)
        {
            // Only the upper end is clamped; a negative distance gives a point before Start.
            distAlongSegment = Math.Min(Length, distAlongSegment);
            return Start + Ray * distAlongSegment;
        }

        /// <summary>
        /// Checks if a given position is roughly on the line.
        /// </summary>
        /// <param name="pos">The position to check how close it is to the line.</param>
        /// <param name="tolerance">The tolerance of distance from the line it could be.</param>
        /// <returns>True if the point is roughly on the line. False otherwise.</returns>
        public bool IsClose(Vector2 pos, float tolerance)
        {
            // The four half-space tests bound a box around the segment, grown by tolerance at both
            // ends and to each side; the point must lie inside all four.
            Vector2 counterBack = this.Start - Ray * tolerance;
            if (!Vector2Extensions.InHalfSpace(Ray, counterBack, pos))
                return false;
            
            Vector2 tempNorm = Ray.GetRightNormal();
            Vector2 tempOrig = Start - tempNorm * tolerance;
            if (!Vector2Extensions.InHalfSpace(tempNorm, tempOrig, pos))
                return false;

            tempOrig = Start + tempNorm * tolerance;
            if (!Vector2Extensions.InHalfSpace(-tempNorm, tempOrig, pos))
                return false;

            Vector2 end = Start + Ray * (Length + tolerance);
            if (!Vector2Extensions.InHalfSpace(-Ray, end, pos))
                return false;

            return true;
        }
    }
}
