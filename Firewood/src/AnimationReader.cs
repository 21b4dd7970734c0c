using System;

namespace Firewood
{
    public class AnimationReader : Microsoft.Xna.Framework.Content.ContentTypeReader<Animation>
    {
        protected override Animation Read(Microsoft.Xna.Framework.Content.ContentReader input, Animation existingInstance)
        {
            // The fields must be read in the order they were written: texture, tiles across, tiles
            // down, first frame, last frame.
            Microsoft.Xna.Framework.Graphics.Texture2D tex = input.ReadExternalReference<Microsoft.Xna.Framework.Graphics.Texture2D>();
            int tilesAcross = input.ReadObject<int>();
            int tilesDown = input.ReadObject<int>();
            int frameStart = input.ReadObject<int>();
            int frameEnd = input.ReadObject<int>();

            // The name is the asset path after its first backslash, or the whole path when there
            // is none. The sheet is cut into tilesAcross by tilesDown frames, and the animation
            // runs frameEnd - frameStart + 1 of them, 100 ms each.
            return new Animation(
                input.AssetName.Substring(input.AssetName.IndexOf("\\") + 1), tex,
                tilesAcross, frameEnd - frameStart + 1, tex.Width / tilesAcross, tex.Height / tilesDown, 100);
        }
    }

}
