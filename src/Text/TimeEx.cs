using System;
using System.Globalization;

namespace StdLib.Text
{
	/// <summary>
	/// Useful utilities to convert DateTime objects to their string representations and vice versa.
	/// </summary>
	static public class TimeEx // ...Ex is for 'extended functionality'
	{
		/// <summary>
		/// Converts a string of the format "yyyy-MM-dd~HH-mm-ss.FFFFFFF" (UTC) to a DateTime object
		/// </summary>
		/// <param name="sTime">string representation of desired Time in std format (StdLib)</param>
		/// <returns></returns>
		static public DateTime ConvertTimeStdUTC(this string sTime)
		{
			// Accepts up to seven fraction digits, and trailing ones may be omitted. The styles
			// read the text as UTC and return a DateTime of kind Utc without shifting it to local
			// time.
			return DateTime.ParseExact(sTime, "yyyy-MM-dd~HH-mm-ss.FFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		}

		#region __STANDARD_FORMAT_TIME_CONVERSIONS__

		/// <summary>
		/// Returns string representation of the time with the requested precision
		/// </summary>
		/// <param name="oTime"></param>
		/// <param name="iNumSecFractions"></param>
		/// <returns></returns>
		static public string ToString(this DateTime oTime, int iNumSecFractions)
		{
			string sFormat;

			// Only 0 to 6 digits are allowed here; the default branch covers 6.
			if ((iNumSecFractions < 0) || (iNumSecFractions > 6))
			{
				throw new Exception("Invalid NumSecFractions parameter in DateTime.ToString() method.");
			}

			switch (iNumSecFractions)
			{
				case 0: { sFormat = "yyyy-MM-dd~HH-mm-ss"; break; }
				case 1: { sFormat = "yyyy-MM-dd~HH-mm-ss.f"; break; }
				case 2: { sFormat = "yyyy-MM-dd~HH-mm-ss.ff"; break; }
				case 3: { sFormat = "yyyy-MM-dd~HH-mm-ss.fff"; break; }
				case 4: { sFormat = "yyyy-MM-dd~HH-mm-ss.ffff"; break; }
				case 5: { sFormat = "yyyy-MM-dd~HH-mm-ss.fffff"; break; }
				default: { sFormat = "yyyy-MM-dd~HH-mm-ss.ffffff"; break; }
			}

			// The value is converted to UTC first. InvariantCulture keeps the Gregorian calendar
			// and a fixed format whatever the current culture.
			return oTime.ToUniversalTime().ToString(sFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns string representation of the time span with the requested precision
		/// </summary>
		/// <param name="oTimeSpan"></param>
		/// <param name="iNumSecFractions"></param>
		/// <returns></returns>
		static public string ToString(this TimeSpan oTimeSpan, int iNumSecFractions)
		{
			if ((iNumSecFractions < 0) || (iNumSecFractions > 7))
			{
				throw new Exception("Invalid NumSecFractions parameter in TimeSpan.ToString() method.");
			}

			// Decimal division keeps the value exact: 15,000,000 ticks give 1.5, and "F2" renders
			// "1.50".
			decimal decSeconds = ((decimal)oTimeSpan.Ticks) / TimeSpan.TicksPerSecond; // caution: ticks are measured in hundreds of nanoseconds.

			// Uses the current culture, so the decimal separator follows it.
			return decSeconds.ToString("F" + iNumSecFractions.ToString());
		}

		#endregion

		#region __NON_STANDARD_FORMAT_TIME_CONVERSIONS__

		/// <summary>
		/// Converts a timeSpan to its string representation according to the following rules:
		///		bShowDaysAsHours = if true, days are counted in the hours part.
		///		bShowDaysAsHours = if false, days are presented as a separated part.
		///		bRoundToSeconds == true causes ignoring the millisecond part
		/// </summary>
		/// <param name="oTimeSpan"></param>
		/// <param name="bShowDaysAsHours"></param>
		/// <param name="bRoundToSeconds"></param>
		/// <returns></returns>
		static public string ToString(this TimeSpan oTimeSpan, bool bShowDaysAsHours, bool bRoundToSeconds)
		{
			// Days are folded into hours: 1 day 2 h 3 min 4 s gives "26:03:04". Milliseconds are
			// dropped, not rounded.
			if (bShowDaysAsHours && bRoundToSeconds)
			{
				return string.Format("{0:d}:{1:00}:{2:00}", oTimeSpan.Hours + (24 * oTimeSpan.Days), oTimeSpan.Minutes, oTimeSpan.Seconds);
			}
			if (bShowDaysAsHours && (bRoundToSeconds == false))
			{
				return string.Format("{0:d}:{1:00}:{2:00}.{3:000}", oTimeSpan.Hours + (24 * oTimeSpan.Days), oTimeSpan.Minutes, oTimeSpan.Seconds, oTimeSpan.Milliseconds);
			}
			if ((bShowDaysAsHours == false) && bRoundToSeconds)
			{
				// The same span gives "1-2:03:04" here.
				return string.Format("{0:d}-{1:d}:{2:00}:{3:00}", oTimeSpan.Days, oTimeSpan.Hours, oTimeSpan.Minutes, oTimeSpan.Seconds);
			}

			return string.Format("{0:d}-{1:d}:{2:00}:{3:00}.{4:000}", oTimeSpan.Days, oTimeSpan.Hours, oTimeSpan.Minutes, oTimeSpan.Seconds, oTimeSpan.Milliseconds);
		}

		#endregion
	}
}
