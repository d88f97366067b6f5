using System;
using StdLib.Text;
using Xunit;

namespace StdLib.Tests
{
    public class TextTimeTests
    {
        [Fact]
        public void ConvertTimeStdUTC_ParsesWithAndWithoutFraction()
        {
            DateTime oTime = "2020-01-02~03-04-05.5".ConvertTimeStdUTC();
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, 500, DateTimeKind.Utc), oTime);
            Assert.Equal(DateTimeKind.Utc, oTime.Kind);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), "2020-01-02~03-04-05".ConvertTimeStdUTC());
            Assert.Throws<FormatException>(() => "2020-01-02 03:04:05".ConvertTimeStdUTC());
        }
    }
}
