/*
 * Unit tests for the static helpers in SystemFunction and SysUtil and for a few small value types.
 * They cover string and number checks, text and hex conversions, date formats and month weeks,
 * image resizing, the reversible string cipher, configuration flags and temperature colours. The
 * tests share no state; DateTimeFormat's expected text is built from the current culture's short
 * date.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace Tiger.Common.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ValueChecksAcceptOnlyTheirForm()
        {
            // SystemFunction.IsNumeric rejects a trailing decimal point and null, while
            // SysUtil.IsNumeric accepts surrounding spaces, a separated sign and a trailing point,
            // so the two are not interchangeable.
            Assert.True(SystemFunction.IsNumeric("-1.5"));
            Assert.False(SystemFunction.IsNumeric("1.") || SystemFunction.IsNumeric(null));
            Assert.True(SystemFunction.IsInteger("12"));
            Assert.False(SystemFunction.IsInteger("x1"));
            // IsDate checks the calendar: February 29 passes only in a leap year.
            Assert.True(SystemFunction.IsDate("2024-02-29"));
            Assert.False(SystemFunction.IsDate("2023-02-29"));
            Assert.True(SystemFunction.IsBoolean("True"));
            Assert.False(SystemFunction.IsBoolean("yes"));
            Assert.True(SysUtil.IsNumeric(" + 3. "));
            Assert.True(SysUtil.IsInt("-42"));
            Assert.False(SysUtil.IsInt("4.2"));
            // ObjEquals gives 1 for equal values, -1 for two different objects of one type, and 0
            // for an int against a string or for a null.
            Assert.Equal(1, SysUtil.ObjEquals("a", "a"));
            Assert.Equal(-1, SysUtil.ObjEquals(new object(), new object()));
            Assert.Equal(0, SysUtil.ObjEquals(1, "1"));
            Assert.Equal(0, SysUtil.ObjEquals(null, "1"));
        }

        [Fact]
        public void TextHelpers()
        {
            Assert.Equal(255, SystemFunction.HexToDecimal("FF"));
            Assert.Equal("1F", SystemFunction.DecimalToHex(31));
            // Right returns the whole string when the count exceeds its length, and Left on null
            // returns an empty string.
            Assert.Equal("ab", SystemFunction.Left("abc", 2));
            Assert.Equal("abc", SystemFunction.Right("abc", 5));
            Assert.Equal("bc", SystemFunction.Right("abc", 2));
            Assert.Equal("", SystemFunction.Left(null, 1));
            // SplitString splits on semicolons by default and drops the empty piece after a
            // trailing separator. When the separator is absent, the input comes back as one item.
            Assert.Equal(new[] { "a", "b" }, SystemFunction.SplitString("a;b;"));
            Assert.Equal(new[] { "abc" }, SystemFunction.SplitString("abc", ","));
            // The four parts are packed high byte first: 1×16777216 + 2×65536 + 3×256 + 4 =
            // 16909060. Three parts give 0.
            Assert.Equal(16909060L, SystemFunction.ConvertIP2Int("1.2.3.4"));
            Assert.Equal(0L, SystemFunction.ConvertIP2Int("1.2.3"));
            // GetWords2 turns 1-based numbers into column letters: 26 is Z and 28 rolls over to AB
            // (26 + 2). GetWords3 maps character code 65 to A, while GetWords throws for it.
            Assert.Equal("A", SystemFunction.GetWords2(1));
            Assert.Equal("Z", SystemFunction.GetWords2(26));
            Assert.Equal("AB", SystemFunction.GetWords2(28));
            Assert.Equal("A", SystemFunction.GetWords3(65));
            Assert.Throws<Exception>(() => SystemFunction.GetWords(65));
            // CompressString removes line breaks, comments and whitespace between tags, and keeps
            // the text inside them.
            Assert.Equal("<p><b>x</b></p>", SystemFunction.CompressString("<p>\r\n  <b>x<!-- note --></b>  </p>"));
        }

        [Fact]
        public void DatesAndWeeksOfAMonth()
        {
            DateTime d = new DateTime(2005, 12, 5, 9, 7, 0);
            // SqlDateFormat drops leading zeros, FormatDate pads them, and DateTimeFormat adds
            // hour and minute unpadded after the culture's short date.
            Assert.Equal("2005-12-5", SystemFunction.SqlDateFormat(d));
            Assert.Equal("2005/12/05", SystemFunction.FormatDate(d));
            Assert.Equal(d.ToShortDateString() + " 9:7", SystemFunction.DateTimeFormat(d));
            Assert.Equal(new DateTime(2004, 8, 8), SystemFunction.GetDate("2004/8/8"));
            Assert.Equal(new DateTime(1980, 1, 1), SystemFunction.InitDate());

            // December 2026 starts on a Tuesday and ends on a Thursday: both edge weeks count.
            Assert.Equal(1, SystemFunction.GetDateInMonthWeek(new DateTime(2026, 12, 1)));
            // Weeks run Sunday to Saturday. Day 13 falls in the third week and the last day in the
            // fifth; the list's first week starts in the previous month and its last week ends in
            // the next.
            Assert.Equal(3, SystemFunction.GetDateInMonthWeek(new DateTime(2026, 12, 13)));
            Assert.Equal(5, SystemFunction.GetDateInMonthWeek(new DateTime(2026, 12, 31)));
            var weeks = SystemFunction.GetMonthWeeks(new DateTime(2026, 12, 13));
            Assert.Equal(5, weeks.Count);
            Assert.Equal(new DateTime(2026, 11, 29), weeks[0].FromDate);
            Assert.Equal(new DateTime(2027, 1, 2), weeks[4].ToDate);
            // January 2026 starts on a Thursday: its first days belong to December's last week.
            Assert.Equal(0, SystemFunction.GetDateInMonthWeek(new DateTime(2026, 1, 2)));
            // Days before the month's first Sunday get week 0, and the week list then starts on
            // that Sunday, leaving those days out.
            Assert.Equal(1, SystemFunction.GetDateInMonthWeek(new DateTime(2026, 1, 5)));
            Assert.Equal(new DateTime(2026, 1, 4), SystemFunction.GetMonthWeeks(new DateTime(2026, 1, 9))[0].FromDate);
        }

        [Fact]
        public void ResizeImageKeepsTheAspectInsideTheBox()
        {
            // GetNewSize fits the source (last two arguments) into the box while keeping its
            // ratio: 200×100 scales by 0.25 to 50×25. A source already inside the box keeps its
            // size.
            Assert.Equal(new Size(50, 25), SystemFunction.GetNewSize(50, 50, 200, 100));
            Assert.Equal(new Size(25, 50), SystemFunction.GetNewSize(50, 50, 100, 200));
            Assert.Equal(new Size(10, 20), SystemFunction.GetNewSize(50, 50, 10, 20));
            foreach (Size s in new[] { new Size(200, 100), new Size(100, 200) })
            {
                using (Bitmap src = new Bitmap(s.Width, s.Height))
                {
                    using (Graphics g = Graphics.FromImage(src)) g.Clear(Color.Red);
                    // The result fills the whole 50×50 box. The scaled picture covers the middle,
                    // and the band along its short side stays transparent, which the zero alpha at
                    // the edge pixel checks.
                    Bitmap bmp = SystemFunction.ResizeImage(src, 50, 50);
                    Assert.Equal(new Size(50, 50), bmp.Size);
                    Assert.Equal(255, bmp.GetPixel(25, 25).R);
                    Point edge = s.Width > s.Height ? new Point(25, 3) : new Point(3, 25);
                    Assert.Equal(0, bmp.GetPixel(edge.X, edge.Y).A);
                }
            }
            // GenericImage exposes the bytes as a stream and keeps the MIME type as given.
            GenericImage img = new GenericImage("image/png", new byte[] { 1, 2, 3 });
            Assert.Equal(3, img.ImageStream.Length);
            Assert.Equal("image/png", img.ImageType);
        }

        [Fact]
        public void EncryptedStringsDecryptBack()
        {
            // Each character becomes four code characters, so the empty string comes back empty.
            // "ab" and "ba" encode differently, and non-ASCII text survives the round trip.
            foreach (string s in new[] { "hello", "P@ss w0rd!~", "", "0" })
            {
                string code = SystemFunction.EnCryptString(s);
                Assert.Equal(s.Length * 4, code.Length);
                Assert.Equal(s, SystemFunction.DeCryptString(code));
            }
            Assert.NotEqual(SystemFunction.EnCryptString("ab"), SystemFunction.EnCryptString("ba"));
            Assert.Equal("价格 ü", SystemFunction.DeCryptString(SystemFunction.EnCryptString("价格 ü")));
            // Encode and Decode round-trip with key values set directly on the instance.
            TigerRSA wide = new TigerRSA { PublicKey = 11, PrivateKey = 19091, Modulus = 52961 };
            Assert.Equal("Data (8)", wide.Decode(wide.Encode("Data (8)")));
        }

        [Fact]
        public void SettingsFlagsComeFromConfig()
        {
            // The expected flags and percent format come from the test configuration file.
            Assert.True(SystemFunction.IsGlobalWeb());
            Assert.False(SystemFunction.isGlobalLinePlan());
            Assert.Equal("{0:0.0%}", SystemFunction.PercentFomat);
        }

        [Fact]
        public void TemperatureColours()
        {
            // 12.5 and 15 share a colour; -35 and 55 each get their own.
            Assert.Equal("#ccff99", new Temperature(12.5f).TemperatureColor);
            Assert.Equal("#ccff99", new Temperature(15f).TemperatureColor);
            Assert.Equal("#ffffff", new Temperature(-35f).TemperatureColor);
            Assert.Equal("#666666", new Temperature(55f).TemperatureColor);
        }
    }
}
