/*
 * Tests for the string parsers, the string helpers and the time formatting extensions of
 * StdLib.Text. InThaiCulture switches the thread culture for the checks and restores it in
 * finally. This lets the time tests show that formatting and parsing keep the same years under
 * another calendar.
 */
using System;
using System.Globalization;
using System.Threading;
using StdLib.Text;
using Xunit;

namespace StdLib.Tests
{
    public class TextTimeTests
    {
        /// <summary>Runs the checks under the Thai culture, whose calendar is the Buddhist one.</summary>
        internal static void InThaiCulture(Action oChecks)
        {
            CultureInfo oCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
            try { oChecks(); }
            finally { Thread.CurrentThread.CurrentCulture = oCulture; }
        }

        [Fact]
        public void StringParser_GetBytes_ReadsHexPairs()
        {
            // Hex digit pairs in either case, separated by any white space; a blank string gives
            // no bytes.
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x10, 0xbc }, StringParser.GetBytes(" 0a FF\t10\r\nBc "));
            Assert.Empty(StringParser.GetBytes("  "));
            // Errors: a non-hex character, an odd number of digits, and a single digit followed by
            // a blank.
            Assert.Contains("invalid character", Assert.Throws<Exception>(() => StringParser.GetBytes("0g")).Message);
            Assert.Contains("unexpected end of string", Assert.Throws<Exception>(() => StringParser.GetBytes("0a1")).Message);
            Assert.Contains("followed by a blank", Assert.Throws<Exception>(() => StringParser.GetBytes("1 2")).Message);
        }

        [Fact]
        public void StringParser_FnStyle_SplitsFunctionsAndAttributes()
        {
            // Each function name pairs with the text inside its outer brackets. Nested brackets
            // stay in the argument, and a space before the bracket is allowed.
            string[][] aasResult = StringParser.FnStyle("f1(a,b) f2 (x(y)) f3 (z)");
            Assert.Equal(new[] { new[] { "f1", "a,b" }, new[] { "f2", "x(y)" }, new[] { "f3", "z" } }, aasResult);
            // A bracketed part without a name gets an empty name, and a name without brackets gets
            // an empty argument. Only the outer pair of [[1]] is removed.
            Assert.Equal(new[] { new[] { "", "grey" }, new[] { "g", "" } }, StringParser.FnStyle("<grey> g", '<', '>'));
            Assert.Equal(new[] { new[] { "f", "[1]" } }, StringParser.FnStyle("f[[1]]", '[', ']'));
            Assert.Contains("brackets mismatch", Assert.Throws<Exception>(() => StringParser.FnStyle("f(a")).Message);
            Assert.Contains("unexpected closing bracket", Assert.Throws<Exception>(() => StringParser.FnStyle("f) ")).Message);
            Assert.Contains("same char", Assert.Throws<Exception>(() => StringParser.FnStyle("f", '|', '|')).Message);
        }

        [Fact]
        public void StringUtil_BlankAndEndingNumber()
        {
            Assert.True(StringUtil.IsNonBlank(" x "));
            Assert.False(StringUtil.IsNonBlank(" \t"));
            Assert.False(StringUtil.IsNonBlank(null));
            // The digits start at position 4, and the number drops the leading zeros. An all-digit
            // string splits at 0 and has a null prefix.
            Assert.Equal(4, StringUtil.GetSplitPosOfEndsOnNumber("item0042"));
            Assert.Equal(42, StringUtil.GetEndingNumber("item0042"));
            Assert.Equal("item", StringUtil.GetPrefixBeforeEndingNumber("item0042"));
            Assert.Equal(0, StringUtil.GetSplitPosOfEndsOnNumber("17"));
            Assert.Null(StringUtil.GetPrefixBeforeEndingNumber("17"));
            Assert.Equal(-1, StringUtil.GetEndingNumber("item"));
            // No trailing digits, or more digits than an int holds (12345678901), give -1.
            Assert.Equal(-1, StringUtil.GetEndingNumber("log12345678901"));
        }

        [Fact]
        public void TimeEx_WritesTimesAndSpans_AndParsesStdUTC()
        {
            DateTime oUtc = new DateTime(2020, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);
            // Two fraction digits truncate 678 ms to 67, so parsing back gives 670 ms, 8 ms less.
            // A local time is written as its UTC value.
            Assert.Equal("2020-01-02~03-04-05.67", oUtc.ToString(2));
            Assert.Equal("2020-01-02~03-04-05", oUtc.ToLocalTime().ToString(0));
            Assert.Equal(oUtc.AddMilliseconds(-8), oUtc.ToString(2).ConvertTimeStdUTC());
            InThaiCulture(() => Assert.Equal("2020-01-02~03-04-05.67", oUtc.ToString(2)));
            InThaiCulture(() => Assert.Equal(oUtc.AddMilliseconds(-8), "2020-01-02~03-04-05.67".ConvertTimeStdUTC()));
            // A digit count beyond the accepted range throws.
            Assert.Throws<Exception>(() => oUtc.ToString(7));
            TimeSpan oSpan = new TimeSpan(1, 2, 3, 4, 567);
            // 1 day 2:03:04.567 is 86400 + 7200 + 180 + 4 = 93784 seconds, written with three
            // decimals. With both flags set, the day folds into 26 hours and the milliseconds are
            // dropped; with both cleared, the day becomes a prefix and the milliseconds stay.
            Assert.Equal("93784.567", oSpan.ToString(3));
            Assert.Equal("26:03:04", oSpan.ToString(true, true));
            Assert.Equal("1-2:03:04.567", oSpan.ToString(false, false));
            Assert.Throws<Exception>(() => oSpan.ToString(8));

            DateTime oTime = "2020-01-02~03-04-05.5".ConvertTimeStdUTC();
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, 500, DateTimeKind.Utc), oTime);
            Assert.Equal(DateTimeKind.Utc, oTime.Kind);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), "2020-01-02~03-04-05".ConvertTimeStdUTC());
            // Only the form that ToString writes is parsed; spaces and colons throw
            // FormatException.
            Assert.Throws<FormatException>(() => "2020-01-02 03:04:05".ConvertTimeStdUTC());
        }
    }
}
