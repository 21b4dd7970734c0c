/*
 * Plain settings holder with an asset name and integers for frames per line, total frames, and
 * frame width and height. Nothing here checks their values.
 */
namespace Firewood
{
    #region Imports
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    #endregion

    public class AnimationInfo
    {
        public string AssetName { get; set; }
        public int FramesPerLine { get; set; }
        public int NumFrames { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
    }
}
