/*
 * Eases from a to b along a quadratic Bézier curve that runs from (0,0) to (1,1) and is bent by
 * the control point.
 */
namespace Firewood
{
    #region Imports
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    #endregion

    public class QuadraticCurve : ICurve
    {
        private Vector2 controlPoint;

        public QuadraticCurve(Vector2 controlPoint)
        {
            SetControlPoint(controlPoint);
        }
        public void SetControlPoint(Vector2 controlPoint)
        {
            this.controlPoint = controlPoint;
        }

        public float Interpolate(float a, float b, float t)
        {
            // Solves (1-2cx)s²+2cx·s = t for the curve parameter s. For control (0.25,0.75) and
            // t=0.5, this gives s≈0.618.
            double x = (-controlPoint.X) / (1 - 2 * controlPoint.X) +
                      Math.Sqrt(4 * controlPoint.X * controlPoint.X + 4 * (1 - 2 * controlPoint.X) * t) / (2 - 4 * controlPoint.X);

            // The curve's y at s (≈0.736 in that example) weights the lerp.
            double q = (1 - 2 * controlPoint.Y)*x*x + 2*controlPoint.Y*x;

            return MathHelper.Lerp(a, b, (float)q);
        }
    }
}
