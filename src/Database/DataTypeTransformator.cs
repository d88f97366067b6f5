using System;
using System.Data.SqlTypes;

namespace StdLib.Database
{
    /// <summary>
    /// Transform non-compatible value types to a compatible ones.
    /// </summary>
    internal static class DataTypeTransformator
    {
        /// <summary>
        /// Ensures that type of the specified variable is one of the following:
        /// {int, long, double, string, bool, DateTime, byte[]} or null.
        /// </summary>
        /// <param name="oVal">Value to ensure or transform into correct type.</param>
        /// <returns>Value which type is one of the following: {int, long, double, string, bool, DateTime, byte[]}, null.</returns>
        public static object ToMajorType(object oVal)
        {
            // Values of the seven major types pass through unchanged. Smaller signed types become
            // int; uint and ulong become long; float and decimal become double; SqlBoolean becomes
            // bool, with its Null value giving false. SqlDateTime.Null throws when its Value is
            // read. Null and DBNull are tested last because `is` is false for null. Any other
            // type, such as Guid, reaches the throw.
            if (oVal is int ||
                oVal is long ||
                oVal is double ||
                oVal is string ||
                oVal is bool ||
                oVal is DateTime ||
                oVal is byte[])
            {
                return oVal; // Major (compatible) type
            }
            else if (oVal is ulong) { return (long)((ulong)oVal); }
            else if (oVal is uint) { return (long)((uint)oVal); }
            else if (oVal is short) { return (int)((short)oVal); }
            else if (oVal is ushort) { return (int)((ushort)oVal); }
            else if (oVal is byte) { return (int)((byte)oVal); }
            else if (oVal is sbyte) { return (int)((sbyte)oVal); }
            else if (oVal is float) { return (double)((float)oVal); }
            else if (oVal is decimal) { return (double)((decimal)oVal); }
            else if (oVal is SqlBoolean) { return ((SqlBoolean)oVal).IsTrue; }
            else if (oVal is SqlDateTime) { return ((SqlDateTime)oVal).Value; }
            else if (oVal == null || oVal is DBNull) { return null; }
            throw new Exception("Error in DataTypeTransformator.ToMajorType(): unsupported type.");
        }
    }
}
