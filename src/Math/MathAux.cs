/*
 * Returns true for NaN and for either infinity, i.e. any non-finite value.
 */
using System;

namespace StdLib.Math
{
    public class MathAux
    {
        public static bool IsNaN(double d)
        {
            return double.IsNaN(d) || double.IsInfinity(d) || double.IsNegativeInfinity(d) || double.IsPositiveInfinity(d);
        }
    }
}
