/*
 * Describes a cubic Hermite curve from C0 to C1 with tangents T0 and T1, and evaluates it as a
 * position plus a unit direction, estimated away from the ends by a forward step of TDelta.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Firewood
{
	public struct Spline
	{
		public Vector2 C0;
		public Vector2 C1;
		public Vector2 T0;
		public Vector2 T1;

		public float TDelta;

		public Spline (Vector2 c0, Vector2 c1, Vector2 t0, Vector2 t1)
		{
			C0 = c0;
			C1 = c1;
			T0 = t0;
			T1 = t1;
			TDelta = 0.001f;
		}

		public Spline (Vector2 c0, Vector2 c1, Vector2 t0, Vector2 t1, float tDelta)
		{
			C0 = c0;
			C1 = c1;
			T0 = t0;
			T1 = t1;
			TDelta = tDelta;
		}

		/// <summary>
		/// At exactly 0 or 1 the stored end tangents are used; otherwise the direction is the
		/// difference from t + TDelta, which near t = 1 evaluates the polynomial past the end
		/// point.
		/// </summary>
		public PointTangent Evaluate (float t)
		{
			Vector2 position = Vector2.Hermite (C0, T0, C1, T1, t);
			Vector2 tangent;

			if (t == 0)
			{
				tangent = T0;
			}
			else if (t == 1)
			{
				tangent = T1;
			}
			else
			{
				Vector2 plus = Vector2.Hermite (C0, T0, C1, T1, t + TDelta);
				tangent = plus - position;
			}

			tangent.Normalize ();

			return new PointTangent (position, tangent);
		}
	}
}
