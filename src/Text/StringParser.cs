/*
 * Static string-parsing helpers: one decodes pairs of hex digits, which may be separated by
 * blanks, into bytes; the other splits function-style text into name/content pairs. FnStyle walks
 * the string and hands off to FnStyle_ExtractFunction to read a name and to
 * FnStyle_ExtractAttribute to read one bracketed group. Each helper fills a slot of a shared
 * two-element array and returns the index where the caller resumes scanning. The blank set and hex
 * lookup table are static and filled once by the static constructor.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace StdLib.Text
{
	/// <summary>
	/// "StringParser" class is a utility class, the functions in which provide basic functionality for parsing strings.
	/// </summary>
	public class StringParser
	{
		#region __DATA__

		static private HashSet<char> ms_oDefaultBlankChars = new HashSet<char> { ' ', '\t', '\n', '\r' };
		static private Dictionary<char, byte> ms_oHexadecimalMap;

		#endregion

		#region __CTOR_AND_INIT__

		/// <summary>
		/// Class default constructor
		/// </summary>
		static StringParser()
		{
			// Both letter cases map to the same value, so "ab" and "AB" decode alike.
			ms_oHexadecimalMap = new Dictionary<char, byte>();

			ms_oHexadecimalMap.Add('0', 0);
			ms_oHexadecimalMap.Add('1', 1);
			ms_oHexadecimalMap.Add('2', 2);
			ms_oHexadecimalMap.Add('3', 3);
			ms_oHexadecimalMap.Add('4', 4);
			ms_oHexadecimalMap.Add('5', 5);
			ms_oHexadecimalMap.Add('6', 6);
			ms_oHexadecimalMap.Add('7', 7);
			ms_oHexadecimalMap.Add('8', 8);
			ms_oHexadecimalMap.Add('9', 9);
			ms_oHexadecimalMap.Add('a', 10);
			ms_oHexadecimalMap.Add('A', 10);
			ms_oHexadecimalMap.Add('b', 11);
			ms_oHexadecimalMap.Add('B', 11);
			ms_oHexadecimalMap.Add('c', 12);
			ms_oHexadecimalMap.Add('C', 12);
			ms_oHexadecimalMap.Add('d', 13);
			ms_oHexadecimalMap.Add('D', 13);
			ms_oHexadecimalMap.Add('e', 14);
			ms_oHexadecimalMap.Add('E', 14);
			ms_oHexadecimalMap.Add('f', 15);
			ms_oHexadecimalMap.Add('F', 15);
		}

		#endregion

		#region __PUBLIC_STATIC_FUNCTIONS__

		/// <summary>
		/// Converts strings of hex representation to bytes
		/// </summary>
		/// <param name="sStr"></param>
		/// <returns></returns>
		static public byte[] GetBytes(string sStr)
		{
			List<byte> oLstOut = new List<byte>();
			byte btLowNibble, btHighNibble;
			char cTmp;

			// Blanks are allowed only between byte pairs; an empty or all-blank string yields an
			// empty array.
			for (int iChrIdx = 0; iChrIdx < sStr.Length; iChrIdx++)
			{
				cTmp = sStr[iChrIdx];

				if (ms_oDefaultBlankChars.Contains(cTmp))
				{
					continue;
				}

				if (!ms_oHexadecimalMap.TryGetValue(cTmp, out btHighNibble))
				{
					throw new Exception("Error in StringParser.GetBytes(): invalid character in the input string.");
				}

				// The index advances inside the loop to take the second digit, so each pass of the
				// loop consumes exactly one byte's two characters.
				if (++iChrIdx >= sStr.Length)
				{
					throw new Exception("Error in StringParser.GetBytes(): second char of a number is missing - unexpected end of string.");
				}

				cTmp = sStr[iChrIdx];

				if (ms_oDefaultBlankChars.Contains(cTmp))
				{
					throw new Exception("Error in StringParser.GetBytes(): second char of a number is missing - the first followed by a blank.");
				}

				if (!ms_oHexadecimalMap.TryGetValue(cTmp, out btLowNibble))
				{
					throw new Exception("Error in StringParser.GetBytes(): invalid character in the input string.");
				}

				// The first digit is the high nibble: "f0" gives 15 << 4 + 0 = 240.
				oLstOut.Add((byte)((btHighNibble << 4) + btLowNibble));
			}

			return oLstOut.ToArray();
		}

		/// <summary>
		/// Parses strings of pattern 'f1(par1,arg2)[att1=val1][att2=val2]f2(arg11:val11)[...]'
		/// </summary>
		/// <param name="sStr"></param>
		/// <returns></returns>
		static public string[][] FnStyle(string sStr)
		{
			return FnStyle(sStr, '(', ')');
		}

		/// <summary>
		/// Parses strings of pattern 'f1<par1,arg2>[att1=val1][att2=val2]f2<arg11:val11>[...]'
		/// </summary>
		/// <param name="sStr"></param>
		/// <param name="cBracketS"></param>
		/// <param name="cBracketE"></param>
		/// <returns></returns>
		static public string[][] FnStyle(string sStr, char cBracketS, char cBracketE)
		{
			try
			{
				// With equal brackets, FnStyle_ExtractAttribute would treat every bracket as
				// opening, so depth would never return to zero.
				if (cBracketS == cBracketE)
				{
					throw new Exception("invalid input arguments - same char for opening and closing brackets");
				}

				List<string[]> oResult = new List<string[]>();
				string[] asFiAi;
				int iPos = 0;

				while (iPos < sStr.Length)
				{
					if (ms_oDefaultBlankChars.Contains(sStr[iPos]))
					{
						iPos++;
						continue;
					}

					if (sStr[iPos] == cBracketE)
					{
						throw new Exception("unexpected closing bracket.");
					}

					// Slot 0 holds the function name and slot 1 the bracket content; either stays
					// empty when absent.
					asFiAi = new string[] { "", "" };

					// A group with no name before it becomes an entry whose name is empty.
					if (sStr[iPos] == cBracketS)
					{
						// grey function case (without the name of the function)
						iPos = FnStyle_ExtractAttribute(sStr, iPos + 1, cBracketS, cBracketE, asFiAi);
						oResult.Add(asFiAi);
						continue;
					}

					iPos = FnStyle_ExtractFunction(sStr, iPos, cBracketS, cBracketE, asFiAi);

					// After a name, blanks are skipped and at most one bracketed group is
					// attached; any other character starts the next entry. For "f1(a) f2" the
					// result is [["f1","a"],["f2",""]].
					while (iPos < sStr.Length)
					{
						if (ms_oDefaultBlankChars.Contains(sStr[iPos]))
						{
							iPos++;
							continue;
						}

						if (sStr[iPos] == cBracketE)
						{
							throw new Exception("unexpected closing bracket.");
						}

						if (sStr[iPos] == cBracketS)
						{
							iPos = FnStyle_ExtractAttribute(sStr, iPos + 1, cBracketS, cBracketE, asFiAi);
						}

						break;
					}

					oResult.Add(asFiAi);
				}

				return oResult.ToArray();
			}
			catch (Exception oEx)
			{
				// Every failure is rethrown with this prefix and the original exception kept as
				// the inner one.
				throw new Exception("Error in StringParser.FnStyle(): " + oEx.Message, oEx);
			}
		}

		#endregion

		#region __PRIVATE_STATIC_METHODS__

		/// <summary>
		/// Low-level method - extracts a single attribute pattern
		/// </summary>
		/// <param name="sStr"></param>
		/// <param name="iStartIdx"></param>
		/// <param name="cBracketS"></param>
		/// <param name="cBracketE"></param>
		/// <param name="asFiAi"></param>
		/// <returns></returns>
		static private int FnStyle_ExtractAttribute(string sStr, int iStartIdx, char cBracketS, char cBracketE, string[] asFiAi)
		{
			StringBuilder oCurAttr = new StringBuilder();
			// Called just past the opening bracket, so depth starts at 1.
			int iBracketDepth = 1;

			for (; iStartIdx < sStr.Length; iStartIdx++)
			{
				if (sStr[iStartIdx] == cBracketS)
				{
					iBracketDepth++;
				}
				else if (sStr[iStartIdx] == cBracketE)
				{
					iBracketDepth--;
				}

				// Nested brackets stay in the text: for "(a(b))" the content is "a(b)" and the
				// returned index is just past the last bracket.
				if (iBracketDepth == 0)
				{
					asFiAi[1] = oCurAttr.ToString();
					return iStartIdx + 1;
				}

				oCurAttr.Append(sStr[iStartIdx]);
			}

			// Reaching the end of the string while depth is still above zero means an unclosed
			// group.
			throw new Exception("brackets mismatch.");
		}

		/// <summary>
		/// Low-level method - extracts a single function name (not a complete pattern - attribute patterns are extracted elsewhere)
		/// </summary>
		/// <param name="sStr"></param>
		/// <param name="iStartIdx"></param>
		/// <param name="cBracketS"></param>
		/// <param name="cBracketE"></param>
		/// <param name="asFiAi"></param>
		/// <returns></returns>
		private static int FnStyle_ExtractFunction(string sStr, int iStartIdx, char cBracketS, char cBracketE, string[] asFiAi)
		{
			StringBuilder oCurFnName = new StringBuilder();

			// The do-while reads a character before checking length, so the caller must pass an
			// index inside the string.
			do
			{
				if (sStr[iStartIdx] == cBracketE)
				{
					throw new Exception("unexpected closing bracket.");
				}

				// The blank or opening bracket is not consumed; its index is returned so FnStyle
				// can handle it.
				if (ms_oDefaultBlankChars.Contains(sStr[iStartIdx]) || (sStr[iStartIdx] == cBracketS))
				{
					asFiAi[0] = oCurFnName.ToString();
					return iStartIdx;
				}

				oCurFnName.Append(sStr[iStartIdx++]);
			}
			while (iStartIdx != sStr.Length);

			asFiAi[0] = oCurFnName.ToString();
			return iStartIdx;
		}

		#endregion
	}
}
