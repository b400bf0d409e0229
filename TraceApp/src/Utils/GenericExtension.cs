using System;

namespace Amotus_Math
{
    /// <summary>
    /// Small numeric helpers.
    /// </summary>
    public static class GenericExtension
    {
        /// <summary>
        /// The value pinned into [min, max].
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            return value.CompareTo(max) > 0 ? max : value;
        }
    }
}
