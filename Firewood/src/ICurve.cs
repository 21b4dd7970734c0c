namespace Firewood
{
    /// <summary>
    /// Represents the functions that define how objects are interpolated.
    /// </summary>
    public interface ICurve
    {
        /// <summary>
        /// Maps t, which runs from 0 to 1, to a value between a and b.
        /// </summary>
        float Interpolate(float a, float b, float t);
    }
}
