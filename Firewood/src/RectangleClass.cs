/*
 * Mutable integer rectangle that can be cloned and turned into an XNA Rectangle.
 */
using System;
using Microsoft.Xna.Framework;
namespace Firewood
{
    public class RectangleClass : ICloneable
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; } 

        public Rectangle? ToNullableRect()
        {
            // Always returns a value, never null, despite the nullable return type.
            return new Rectangle(X, Y, Width, Height);
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
