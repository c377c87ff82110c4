/*
 * Checks the string-to-number extensions on quoted, signed, padded and delimited input, full-range
 * edge values and exponent forms, plus Ceiling's rounding and division by zero.
 */
using System;
using libmpv.Extensions;
using Xunit;

namespace Tests
{
    public class FastNumberTests
    {
        [Fact]
        public void IntegerStringsParse()
        {
            // Surrounding quotes do not stop the parse.
            Assert.Equal(42, "\"42\"".ParseInt());
            Assert.Equal(-17, "-17".ParseInt());
            // Parsing ends at the comma.
            Assert.Equal(12, "12,".ParseInt());
            Assert.Equal(0, "".ParseInt());
            // The literal null maps to a null result rather than 0.
            Assert.Null("null".ParseNullableInt());
            Assert.Equal(5, " 5 ".ParseNullableInt());
            Assert.Equal(4294967295u, "4294967295".ParseUInt());
            // This value is above 2^53, so it must be read exactly as an integer rather than
            // through a double.
            Assert.Equal(9007199254740993L, "9007199254740993".ParseLong());
            Assert.Equal(18446744073709551615ul, "18446744073709551615".ParseULong());
            Assert.Equal((ushort)65535, "65535".ParseUShort());
            Assert.Equal((short)-32768, "-32768".ParseShort());
            // 300 does not fit a byte; 300 - 256 = 44.
            Assert.Equal((byte)44, "300".ParseByte());
        }

        [Fact]
        public void JsonNumbersParseAsDouble()
        {
            Assert.Equal(-2.5, "-2.5".ParseDouble());
            Assert.Equal(1500d, "1.5e3".ParseDouble());
            Assert.Equal(1500d, "1.5E+3".ParseDouble());
            Assert.Equal(0.25, "25E-2".ParseDouble());
            Assert.Equal(7d, "\"7\"".ParseDouble());
            Assert.Equal(0.125f, "0.125".ParseFloat());
        }

        [Fact]
        public void CeilingRoundsUpPositiveRemainders()
        {
            Assert.Equal(4, FastNumber.Ceiling(7, 2));
            Assert.Equal(3, FastNumber.Ceiling(6, 2));
            // -7 / 2 is -3.5, and rounding up gives -3.
            Assert.Equal(-3, FastNumber.Ceiling(-7, 2));
            Assert.Throws<DivideByZeroException>(() => FastNumber.Ceiling(1, 0));
        }
    }
}
