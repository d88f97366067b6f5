using System;

namespace StdLib.Math
{
	static public class BinaryOperations
	{
		static public int ShiftAndWrap(int iVal, int iShift)
		{
			iShift &= 0x1F; // actually equivalent to mod 32 (in C)
			int i = (int)iVal;
			uint bitsLost = (uint)i >> (32 - iShift);

			return (i << iShift) | (int)bitsLost;
		}
	}
}
