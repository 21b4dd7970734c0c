namespace Firewood
{
    #region Imports
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    #endregion

    public static class Vector2Extensions
    {
        /// <summary>
        /// This function get the right normal of the given input. (Think of the input as the normal defining a side of a plane.)
        /// </summary>
        public static Vector2 GetRightNormal(this Vector2 input)
        {
            // Rotates 90 degrees clockwise: (1, 0) gives (0, -1).
            return new Vector2(input.Y, -input.X);
        }
        /// <summary>
        /// This is returns whether or not the given point to test is in the half-space given by the normal vector, and a point on that plane.
        /// </summary>
        public static bool InHalfSpace(this Vector2 input, Vector2 pointOnPlane, Vector2 pointToTest)
        {
            // True on the plane itself and on the side the normal points to. The normal does not
            // need unit length.
            return Vector2.Dot(input, pointOnPlane) <= Vector2.Dot(input, pointToTest);
        }
        /// <summary>
        /// Converts the given point to a vector2.
        /// </summary>
        public static Vector2 ToVector2(this Point input)
        {
            return new Vector2(input.X, input.Y);
        }
        public static Vector3 ToVector3(this Vector2 input, float z)
        {
            return new Vector3(input, z);
        }
        public static Vector3 ToVector3(this Vector2 input)
        {
            return ToVector3(input, 0.0f);
        }
    }

    public class BaseCamera
    {
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
        public Viewport Viewport;
        public Vector3 Position;
        public Vector3 Facing;
        public Vector3 Up;

        public virtual void Initialize(Vector3 startPos, ref Viewport viewport, ref Matrix projection)
        {
            Viewport = viewport;
            Position = startPos;
            Facing = Vector3.Forward;
            Up = Vector3.Up;
            this.Projection = projection;
        }
        public virtual void Update(GameTime time)
        {
            View = Matrix.CreateLookAt(this.Position, this.Position + this.Facing, this.Up);
        }

        /// <summary>
        /// Casts a ray through the pixel and returns its point at z = planePos. If near.Z equals
        /// far.Z, for example when the view is parallel to the plane, the divisor is zero.
        /// </summary>
        public Vector3 ScreenToWorldSpace(Vector2 screenSpace, float planePos)
        {
            var near = Viewport.Unproject(new Vector3(screenSpace.X, screenSpace.Y, 0.0f), Projection, View, Matrix.Identity);
            var far = Viewport.Unproject(new Vector3(screenSpace.X, screenSpace.Y, 1.0f), Projection, View, Matrix.Identity);
            // For example, with near.Z = 10, far.Z = -90 and planePos = 0, t is 0.1.
            return Vector3.Lerp(near, far, (planePos - near.Z) / (far.Z - near.Z));
        }
    }

    public static class Vector3Extensions
    {
        /// <summary>
        /// Calculates the Angle between this vector and another in radians.
        /// </summary>
        public static float GetAngleBetween(this Vector3 input, Vector3 other)
        {
            // Works on copies, since Vector3 is a struct passed by value; a zero vector normalizes
            // to NaN.
            input.Normalize();
            other.Normalize();

            // Remember to check the Sign!
            float sign = (Vector3.Cross(input, other).Z < 0) ? -1 : 1;
            // Rounding can push the dot product slightly outside [-1, 1], and Acos then returns
            // NaN.
            return ((float)Math.Acos(Vector3.Dot(input, other)) * sign);
        }

        /// <summary>
        /// This converts the given vector into a Vector2 by discarding its z component.
        /// </summary>
        public static Vector2 ToVector2(this Vector3 input)
        {
            return new Vector2(input.X, input.Y);
        }

        /// <summary>
        /// This function returns a normalized copy of the given vector.
        /// </summary>
        public static Vector3 Normalized(this Vector3 input)
        {
            Vector3 result = input;
            result.Normalize();
            return result;
        }
    }
}
