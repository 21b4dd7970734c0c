/*
 * Adds PickRandom to any sequence: it takes the element at an index from RandManager.BalancedRand
 * on the named channel, and returns the type's default value for an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Firewood
{
    public static class IEnumerableExtensions
    {
        public static Type PickRandom<Type>(this IEnumerable<Type> list, string channel)
        {
            if (list.Count() > 0)
                return list.ElementAt(RandManager.BalancedRand(channel, list.Count()));
            else
                return default(Type);
        }
    }
}
