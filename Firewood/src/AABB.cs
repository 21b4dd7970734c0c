/*
 * Holds an axis-aligned box and tests whether a point lies inside it, with the edges included.
 */
namespace Firewood
{
    public struct AABB
    {
        public float Left;
        public float Right;
        public float Top;
        public float Bottom;

        public bool Contains(Microsoft.Xna.Framework.Vector2 pos)
        {
            // Top is the larger Y here, so if Left exceeds Right or Bottom exceeds Top, no point
            // is contained.
            return pos.X >= Left 
                && pos.X <= Right 
                && pos.Y >= Bottom 
                && pos.Y <= Top;
        }
    }
}
