/*
 * A tail segment's position and height; Update adds heightVel times seconds to height and returns
 * the changed struct, which callers must store when working on a copy.
 */
using Microsoft.Xna.Framework;

namespace Rainbow
{
    public struct TailSegment
    {
        public float height;
        public float heightVel;
        public Vector3 pos;

        /// <param name="timeDelta">In seconds</param>
        public TailSegment Update(float timeDelta)
        {
            
            height += heightVel * timeDelta;


            return this;
        }
                                       

    }
}
