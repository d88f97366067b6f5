using System;

namespace StdLib.Text
{
	public class StringUtil
	{
		static public bool IsNonBlank(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return false;
			}

			// A string of only whitespace counts as blank.
			return !string.IsNullOrEmpty(s.Trim());
		}

		// returns the position of the first digit of the number at the end, or -1 if the string does not end on a digit
		static public int GetSplitPosOfEndsOnNumber(string s)
		{
			if ((s == null) || (s.Length == 0)) return -1;
			if (char.IsDigit(s[s.Length - 1]) == false) return -1;

			// Walks back over the trailing digits: "ab12" gives 2, "123" gives 0.
			for (int i = s.Length - 2; i >= 0; i--)
			{
				if (char.IsDigit(s[i]) == false) return i + 1;
			}

			return 0;
		}

		// returns the number at the end of the string, or -1 if there is none or it does not fit an int
		static public int GetEndingNumber(string s)
		{
			int iSplitPos = GetSplitPosOfEndsOnNumber(s);
			if (iSplitPos < 0) return -1;
			int iNumber;
			// Digits beyond int range, such as "x99999999999", also give -1.
			return int.TryParse(s.Substring(iSplitPos), out iNumber) ? iNumber : -1;
		}

		// returns the part before the number at the end, or null if there is no such part
		static public string GetPrefixBeforeEndingNumber(string s)
		{
			int iSplitPos = GetSplitPosOfEndsOnNumber(s);
			// 0 means the whole string is digits, which also yields null rather than "".
			if (iSplitPos <= 0) return null;
			return s.Substring(0, iSplitPos);
		}
	}
}
