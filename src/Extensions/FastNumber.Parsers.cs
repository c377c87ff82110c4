/*
 * Turns NUL-terminated char buffers into numbers without allocating. Every integer parser funnels
 * into FastULongParse, and the narrower ones cast its result down. FastDoubleParse builds a
 * decimal mantissa and a base-ten exponent, then scales once at the end.
 */
using System.Runtime.CompilerServices;

namespace libmpv.Extensions
{
    public static partial class FastNumber
    {
        #region Pointer Conversions

        // Each parser reads from a pinned, NUL-terminated string and stops at the first char
        // that is not part of the number.

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe ulong FastULongParse(char* number)
        {
            // Digits accumulate most significant first: for "407", value goes 4, then 40, then
            // 407.
            var value = 0ul;
            // The loop ends at the first char IsDigit rejects; with no digits read the result is
            // 0.
            while ((*number).IsDigit())
            {
                value = value * 10 + (ulong) (*number - '0');
                number++;
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe long FastLongParse(char* number)
        {
            // A leading minus is skipped and the unsigned result negated, so "-17" gives -17; a
            // plus sign is not skipped here.
            if (*number == '-') return -(long) FastULongParse(number + 1);
            return (long) FastULongParse(number);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe uint FastUIntParse(char* number)
        {
            // An explicit cast, which outside a checked context keeps only the low 32 bits.
            return (uint) FastULongParse(number);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe int FastIntParse(char* number)
        {
            // Goes through long so the minus sign is handled before the cast down to int.
            return (int) FastLongParse(number);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe int FastShortParse(char* number)
        {
            // Returns int, so any narrowing to short is left to the caller.
            return FastIntParse(number);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe int FastUShortParse(char* number)
        {
            // Returns int, so any narrowing to ushort is left to the caller.
            return (int) FastUIntParse(number);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe double FastDoubleParse(char* number)
        {
            // The sign is read once and applied at the end to the scaled value.
            var negative = *number == '-';
            if (negative) number++;

            // Every digit goes into the mantissa; the fraction digits are taken off the exponent.
            var mantissa = 0d;
            var exponent = 0;
            while ((*number).IsDigit())
            {
                // Integer part: for "1.5e3" the mantissa is 1 here.
                mantissa = mantissa * 10 + (*number - '0');
                number++;
            }

            if (*number == '.')
            {
                number++;
                while ((*number).IsDigit())
                {
                    mantissa = mantissa * 10 + (*number - '0');
                    // Each fraction digit lowers the exponent by one: "1.5" ends with mantissa 15
                    // and exponent -1.
                    exponent--;
                    number++;
                }
            }

            if (*number == 'e' || *number == 'E')
            {
                // Only one optional sign follows the marker; "25E-2" adds -2 to the exponent.
                number++;
                var negativeExponent = *number == '-';
                if (negativeExponent || *number == '+') number++;
                // Exponent digits go through the integer parser, so they also end at the first
                // non-digit.
                var power = (int) FastULongParse(number);
                exponent += negativeExponent ? -power : power;
            }

            // Pow gives 0 for a power of 0 or below, so it is only called with a positive count.
            if (exponent > 0) mantissa *= Pow(10d, exponent);
            else if (exponent < 0) mantissa /= Pow(10d, -exponent);

            // Example: "1.5e3" gives exponent -1 + 3 = 2 and 15 * 100 = 1500; "25E-2" gives 25 /
            // 100 = 0.25.
            return negative ? -mantissa : mantissa;
        }

        #endregion
    }
}
