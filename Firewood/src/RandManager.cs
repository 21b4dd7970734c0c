using System;
using System.Collections.Generic;
using System.Linq;

namespace Firewood
{
    public static class RandManager
    {
        /// <summary>
        /// Shared by every channel, and not guarded for use from several threads.
        /// </summary>
        public static Random rand = new Random();

        private static Dictionary<string, Dictionary<int, Queue<int>>> prevRands 
            = new Dictionary<string, Dictionary<int, Queue<int>>>();       


        /// <summary>
        /// Draws 0 to 99, so a percentage of 0 is never true and 100 or more is always true.
        /// </summary>
        public static bool IsBelowPercentage(string channel, int percentage)
        {
            return BalancedRand(channel, 100) < percentage;
        }

        /// <summary>
        /// generate a random number below max, that avoids the recently generated numbers.
        /// note: each named channel keeps its own queue of "previously-generated-numbers"
        /// for every max it is called with.
        /// </summary>
        public static int BalancedRand(string channel, int max)
        {
            //create the channel balancer if haven't created
            if (!prevRands.ContainsKey(channel))
            {
                // Histories are kept apart per channel and per max, so different ranges never
                // block each other.
                prevRands[channel] = new Dictionary<int, Queue<int>>();
            }

            //create the the queue of maxes if haven't created
            if (!prevRands[channel].ContainsKey(max))
            {
                prevRands[channel][max] = new Queue<int>();
            }

            //generate a random number
            int num;
            // Loops until it finds a value not drawn recently; max must be positive or rand.Next
            // throws.
            do
            {
                num = rand.Next(max);
            }
            while (prevRands[channel][max].Contains(num)); //ensures that the num is not in the queue (basically the previously-generated-numbers)

            TrackRand(channel, max, num);

            return num;
        }


        /// <summary>
        /// Keeps up to the last three values for each max above 3, so at least one value is always
        /// left to draw.
        /// </summary>
        private static void TrackRand(string channel, int max, int num)
        {
            //we only track when max > 3, if its too small, there's no point to track
            if (max <= 3)
            {
                return;
            }

            //add to the tracking queue
            prevRands[channel][max].Enqueue(num);

            //if we acquire more than 3 tracked numbers,
            //we dequeue until it meets back the maximum allowed
            while (prevRands[channel][max].Count > 3)
            {
                prevRands[channel][max].Dequeue();
            }
        }
    }
}
