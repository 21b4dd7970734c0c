/*
 * Holds one shared SpriteFont in a static field for any code to read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Firewood
{
    public static class FontManager
    {
        /// <summary>
        /// Starts null until some caller assigns it.
        /// </summary>
        public static SpriteFont font;
    }
}
