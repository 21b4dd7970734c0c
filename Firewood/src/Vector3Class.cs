/*
 * Mutable class form of XNA's Vector3, with a copy constructor, conversions both ways and a clone.
 * Its members are all floats, so a member copy is a full copy.
 */
using System;
using Microsoft.Xna.Framework;

namespace Firewood
{
    public class Vector3Class : ICloneable
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        /// <summary>
        /// Starts at the origin.
        /// </summary>
        public Vector3Class()
        {
            this.X = 0;
            this.Y = 0;
            this.Z = 0;
        }
        /// <summary>
        /// Reads the original's members, so a null original throws.
        /// </summary>
        public Vector3Class(Vector3Class original)
        {
            this.X = original.X;
            this.Y = original.Y;
            this.Z = original.Z;
        }

        public static Vector3Class FromVector3(Vector3 vector3)
        {
            return new Vector3Class()
            {
                X = vector3.X,
                Y = vector3.Y,
                Z = vector3.Z
            };
        }

        public Vector3 ToVector3()
        {
            // Builds a new value-type Vector3, so later changes to this object don't reach it.
            return new Vector3(this.X, this.Y, this.Z);
        }


        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
