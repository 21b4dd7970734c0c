using Microsoft.Xna.Framework;
using System;

namespace Firewood
{
    public static class MathHelp
    {
        public static double DegreeToRadian(double d)
        {
            return Math.PI * d / 180.0;
        }

        public static double RadianToDegree(double r)
        {
            return 180.0 * r / Math.PI;
        }

        /// <summary>
        /// Clamps value into the range min to max; when min is above max, min wins.
        /// </summary>
        public static float Limit(float min, float value, float max)
        {            
            return MathHelper.Max(min, MathHelper.Min(value, max));
        }

        /// <summary>
        /// randomly shuffles the lists give nthe random seed
        /// </summary>
        /// <param name="rand">A random seed</param>
        /// <param name="count">the number of element in the list</param>
        /// <param name="list">the list to jumble/shuffle</param>
        public static void Jumble(System.Random rand, int count, out int[] list)
        {
            list = new int[count];

            // initial default setup
            for (int i = 0; i < list.Length; i++)
            {
                list[i] = i;
            }

            // jumble the list
            for (int index = 0; index < list.Length; index++)
            {
                // Each slot swaps with itself or a later position, so every order is equally
                // likely.
                int pick = rand.Next(index, list.Length);
                int swap = list[index];
                list[index] = list[pick];
                list[pick] = swap;
            }
        }
    }
}
