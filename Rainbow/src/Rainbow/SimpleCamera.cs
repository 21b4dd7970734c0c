/*
 * Keeps a camera position and look-at target, builds the view matrix from them, and maps points
 * between world and screen space. The projection math uses the viewport and the projection and
 * view matrices held by Core, not getCurrentView, so conversions follow whatever view Core.effect
 * currently holds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rainbow
{
	///
	/// Game (presentation / rendering) specific camera, only concerned with maintaining a view into the game world that is updated to follow the player
	///
	public class SimpleCamera
	{
		public Vector3 Position { get; set; }
		public Vector3 Focus { get; set; }

		public Matrix getCurrentView()
		{
			return Matrix.CreateLookAt(Position, Focus, Vector3.Up);
		}

		public Rectangle getViewBounds(float zPlane)
		{
			Rectangle b = new Rectangle();

			// We get the depth between the camera and a Z plane.

			float xDepth = Position.Z - zPlane;

			// Half the visible height is the depth times the tangent of half the view angle; for
			// example, depth 10 with tangent 0.5 gives a half height of 5 and a height of 10.
			float xHalfHeight = xDepth * Core.ProjInfo.TanHalfViewAngle;

			b.Height = (int)(2 * xHalfHeight);

			float xHalfWidth = (xHalfHeight * Core.ProjInfo.AspectRatio);

			b.Width = (int)(2 * xHalfWidth);

			// The corner is the camera's X and Y minus the half extents, so the rectangle is
			// centred on Position, not on Focus.
			b.X = (int)(Position.X - xHalfWidth);

			b.Y = (int)(Position.Y - xHalfHeight);

			return b;
		}

		public Vector3 ConvertWorldToScreenSpace(Vector3 worldPos)
		{
			Vector3 screenSpace = Core.graphics.GraphicsDevice.Viewport.Project(worldPos, Core.effect.Projection, Core.effect.View, Matrix.Identity);

			// The projected depth is discarded.
			return new Vector3(screenSpace.X, screenSpace.Y, 0);
		}

		public Vector3 ConvertScreenToWorldSpace(Vector3 screenPos, float zPos)
		{
			Viewport parentViewport = Core.graphics.GraphicsDevice.Viewport;

			Vector3 leftBackScreenPos = parentViewport.Unproject(new Vector3(screenPos.X, screenPos.Y, 0),
						Core.effect.Projection, Core.effect.View, Matrix.Identity);

			Vector3 rightFrontScreenPos = Core.graphics.GraphicsDevice.Viewport.Unproject(new Vector3(screenPos.X, screenPos.Y, 1f),
							Core.effect.Projection, Core.effect.View, Matrix.Identity);

			// Interpolates along the ray from the near point to the far point until Z reaches
			// zPos; for example, a near Z of 9, a far Z of -91 and a zPos of 0 give t = 0.09.
			return Vector3.Lerp(leftBackScreenPos, rightFrontScreenPos, (zPos - leftBackScreenPos.Z) / (rightFrontScreenPos.Z - leftBackScreenPos.Z));
		}
	}
}
