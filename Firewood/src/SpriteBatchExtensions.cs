/*
 * Extension methods that pass these arguments on to SpriteBatch's full DrawString and Draw
 * overloads, so they must be called between the batch's Begin and End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Firewood
{
	/// <summary>
	/// Shorthands that fill the SpriteBatch overloads with no rotation, origin or effects.
	/// </summary>
	public static class SpriteBatchExtensions
	{
		public static void DrawUIString(this SpriteBatch sb, SpriteFont font, string text, Vector2 pos, Color color)
		{
			// Scale 1 and layer depth 0.
			sb.DrawString (font, text, pos, color, 0, Vector2.Zero,	1, SpriteEffects.None, 0);
		}

		public static void Draw (this SpriteBatch sb, Texture2D tex, Rectangle rect, Color color, float depth)
		{
			// A null source rectangle draws the whole texture, stretched to fill rect.
			sb.Draw(tex, rect, null, color, 0, Vector2.Zero, SpriteEffects.None, depth);
		}

		public static void Draw (this SpriteBatch sb, Texture2D tex, Vector2 pos, Color color, float scale, float depth)
		{
			// Scale grows the texture from its top-left corner at pos, so a 32x32 texture at scale
			// 2 covers 64x64.
			sb.Draw(tex, pos, null, color, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
		}
	}
}
