/*
 * Parses numeric values taken as JSON text: each public Parse method passes the string through
 * SafeTrim with the double-quote and space characters, then hands it to a private overload of the
 * matching type. Those overloads return zero for null or empty text, and otherwise pin the string
 * and pass a char pointer to a pointer-based parser. Byte reuses the int path and float reuses the
 * double path, narrowing the result with a cast. Ceiling and a loop-based Pow are small arithmetic
 * helpers beside them.
 */
using System.Runtime.CompilerServices;

namespace libmpv.Extensions
{
    public static partial class FastNumber
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Ceiling(int value, int divisor)
        {
            // Rounds up only for a positive remainder: Ceiling(7, 2) = 4 and Ceiling(6, 2) = 3,
            // while a negative value truncates toward zero, so Ceiling(-7, 2) = -3. A divisor of
            // zero throws DivideByZeroException.
            return value / divisor + (value % divisor > 0 ? 1 : 0);
        }
        
        #region JSON  String Casts

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ParseInt(this string json)
        {
            // If nothing is left once quotes and spaces are trimmed, FastIntParse returns 0.
            return FastIntParse(json.SafeTrim('"', ' '));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int? ParseNullableInt(this string json)
        {
            // The null token is tested before any trimming, so only that literal gives null; text
            // that trims to nothing still goes to FastIntParse and becomes 0, not null.
            if ( json.EqualsFast("null") )
                return null;

            return FastIntParse(json.SafeTrim('"', ' '));
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint ParseUInt(this string json)
        {
            return FastUIntParse(json.SafeTrim('"', ' '));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long ParseLong(this string json)
        {
            return FastLongParse(json.SafeTrim('"', ' '));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ulong ParseULong(this string json)
        {
            return FastULongParse(json.SafeTrim('"', ' '));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short ParseShort(this string json)
        {
            return FastShortParse(json.SafeTrim('"', ' '));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort ParseUShort(this string json)
        {
            return FastUShortParse(json.SafeTrim('"', ' '));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte ParseByte(this string json)
        {
            // There is no byte parser of its own; the int result is narrowed by the cast.
            return (byte)FastIntParse(json.SafeTrim('"', ' '));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ParseDouble(this string json)
        {
            return FastDoubleParse(json.SafeTrim('"', ' '));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float ParseFloat(this string json)
        {
            // The float comes from the double parser and is rounded to the nearest float by the
            // cast in FastFloatParse.
            return FastFloatParse(json.SafeTrim('"', ' '));
        }

        #endregion

        #region Data conversion helpers

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double Pow(double x, double y)
        {
            var n = 1d;
            if (y <= 0) return 0d;

            // Only the whole part of y is used: it is truncated to int and x is multiplied that
            // many times, so Pow(2, 3.7) is 2 * 2 * 2 = 8 and Pow(10, 0.5) is 1.
            var exp = (int) y;
            for (var i = 0; i < exp; i++) n *= x;

            return n;
        }

        #endregion

        #region Conversions

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe int FastIntParse(string src)
        {
            // Null or empty input returns 0 before pinning, so the pointer parser is only given
            // text with at least one character.
            if (src.IsNullOrEmpty()) return 0;
            // fixed pins the string so the garbage collector cannot move it while the pointer
            // overload reads its chars; the pointer is valid only inside this block.
            fixed (char* number = src)
            {
                return FastIntParse(number);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe uint FastUIntParse(string src)
        {
            if (src.IsNullOrEmpty()) return 0u;
            fixed (char* number = src)
            {
                return FastUIntParse(number);
            }

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe long FastLongParse(string src)
        {
            if (src.IsNullOrEmpty()) return 0L;
            fixed (char* number = src)
            {
                return FastLongParse(number);
            }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe ulong FastULongParse(string src)
        {
            // Same shape as the other wrappers: a zero for null or empty input, otherwise the
            // pinned string is read through the pointer overload of the same type.
            if (src.IsNullOrEmpty()) return 0UL;
            fixed (char* number = src)
            {
                return FastULongParse(number);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe short FastShortParse(string src)
        {
            if (src.IsNullOrEmpty()) return 0;
            fixed (char* number = src)
            {
                // The pointer overload's result is cast to short before it is returned; the ushort
                // wrapper below does the same with ushort.
                return (short) FastShortParse(number);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe ushort FastUShortParse(string src)
        {
            if (src.IsNullOrEmpty()) return 0;
            fixed (char* number = src)
            {
                return (ushort) FastUShortParse(number);
            }

            
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe double FastDoubleParse(string src)
        {
            if (src.IsNullOrEmpty()) return 0d;
            fixed (char* number = src)
            {
                return FastDoubleParse(number);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe float FastFloatParse(string src)
        {
            if (src.IsNullOrEmpty()) return 0f;
            // There is no float pointer parser; the text is parsed as a double and then narrowed.
            fixed (char* number = src)
                return (float) FastDoubleParse(number);
        }
        #endregion

    }
}
