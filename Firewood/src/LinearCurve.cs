/*
 * Implements ICurve as straight linear interpolation; for a 2, b 6 and t 0.5 it returns 4.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Firewood
{
	public class LinearCurve : ICurve
	{
		#region ICurve implementation
		public float Interpolate (float a, float b, float t)
		{
			return MathHelper.Lerp (a, b, t);
		}
		#endregion
	}
}
