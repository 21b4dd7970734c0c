/*
 * Pairs a 2D point P with a tangent vector T, set together by the constructor.
 */
using Microsoft.Xna.Framework;

namespace Firewood
{
    public struct PointTangent
    {
        public Vector2 P; //Point
        public Vector2 T; //Tangent

        public PointTangent(Vector2 p, Vector2 t)
        {
            P = p;
            T = t;
        }
    }
}
