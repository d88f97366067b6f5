using System;

namespace StdLib.Math
{
	static public class BinaryOperations
	{
		static public int ShiftAndWrap(int iVal, int iShift)
		{
			iShift &= 0x1F; // actually equivalent to mod 32 (in C)
			// Rotates left; the uint cast keeps the right shift logical. For example, 0x80000001
			// shifted by 1 gives 0x00000003.
			uint bitsLost = (uint)iVal >> (32 - iShift);

			return (iVal << iShift) | (int)bitsLost;
		}
	}
}
