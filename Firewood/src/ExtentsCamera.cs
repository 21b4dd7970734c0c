/*
 * Holds a camera that keeps a minimum and a maximum bounding box next to the start position,
 * viewport and projection it hands to BaseCamera, whose Initialize and Update do the camera work.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Firewood
{
    class ExtentsCamera : BaseCamera
    {
		public AABB MinBounds;

		public AABB MaxBounds;

		/// <summary>
		/// Runs BaseCamera's initialization before storing the two bounds.
		/// </summary>
		public void Initialize (AABB minBounds, AABB maxBounds, Vector3 startPos, ref Viewport viewport, ref Matrix projection)
		{
			base.Initialize (startPos,ref viewport,ref projection);
			MinBounds = minBounds;
			MaxBounds = maxBounds;
		}

		public void Update (IEnumerable<GameObject> toTrack, GameTime time)
		{
			foreach (GameObject obj in toTrack)
			{
			}
			base.Update (time);
		}

		private void SetToBounds (AABB target)
		{
		}
    }
}
