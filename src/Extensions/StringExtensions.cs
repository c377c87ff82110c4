/*
 * Provides string and char extension helpers: ASCII-only whitespace, digit and case tests, ordinal
 * substring search (exact or ASCII case-insensitive), pointer-based comparison and equality,
 * trimming, path name and extension extraction, Unix timestamp formatting, and raw char copying.
 * Most searches go through the two four-argument index routines. Trims and path helpers end in
 * UnsafeSubstring, and FastToCharArray copies through the two Memcpy overloads. Many helpers
 * return Empty rather than null for null or empty input, so callers can chain them. Only readonly
 * fields and constants are shared, and no call order is required.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace libmpv.Extensions
{
  public static class StringExtensions
  {
    public static readonly string Empty = "";
    public static readonly string NewLine = "\r\n";
    /// <summary>
    /// Passing true makes this encoding emit a byte order mark.
    /// </summary>
    public static readonly Encoding Utf8 = new UTF8Encoding(true);
    /// <summary>
    /// The first argument turns off the byte order mark; the second makes decoding throw on invalid
    /// bytes instead of substituting characters.
    /// </summary>
    public static readonly Encoding Utf8NoBom = new UTF8Encoding(false, true);
    internal const string DefaultDateTimeFormat = "MM/dd/yyyy HH:mm:ss";

    /// <summary>
    /// A space is code 32, the distance between an ASCII capital and its lowercase form ('A' + 32 =
    /// 'a'); CharToLower and CharToUpper shift by it.
    /// </summary>
    private static readonly char _caseDifference = ' ';
    /// <summary>
    /// Matches "http" or "https", then "://", then any run of characters and a dot; it is not
    /// anchored, so a match anywhere in the string counts.
    /// </summary>
    private static readonly Regex PortalRegex = new Regex("http[s]?\\:\\/\\/.*\\.", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
    /// <summary>
    /// Matches six two-character alphanumeric groups joined by five colons; unanchored, so extra
    /// text around the match still passes.
    /// </summary>
    private static readonly Regex MacRegex = new Regex("([0-9a-zA-Z]{2}\\:){5}([0-9a-zA-Z]{2})", RegexOptions.Compiled | RegexOptions.Singleline);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsValidMac(this string value)
    {
      return !value.IsNullOrEmpty() && MacRegex.IsMatch(value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsValidPortal(this string value)
    {
      return !value.IsNullOrEmpty() && PortalRegex.IsMatch(value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsNullOrEmpty(this string src)
    {
      return src == null || src.Length == 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Any(this string source)
    {
      return source != null && source.Length > 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsNullOrWhiteSpace(this string src)
    {
      // A null or empty string counts as whitespace.
      if (src.IsNullOrEmpty()) { return true; }

      for (var i = 0; i < src.Length; i++)
      {
        if (!src[i].IsWhite()) { return false; }
      }
      return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsWhite(this char c)
    {
      // Accepts space and the control range tab through carriage return (tab, line feed, vertical
      // tab, form feed, carriage return); other Unicode spaces do not count.
      return c == ' ' || (c >= '\t' && c <= '\r');
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsDigit(this char c)
    {
      // ASCII digits only; other Unicode digit characters return false.
      return c >= '0' && c <= '9';
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsDigit(this string src)
    {
      // An empty string is not a number, so this returns false before the loop, which would
      // otherwise return true.
      if (src.IsNullOrEmpty()) { return false; }

      for (var i = 0; i < src.Length; i++)
      {
        var s = src[i];
        if (!s.IsDigit()) { return false; }
      }
      return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool ContainsString(this string src, string value)
    {
      // Passes the full lengths straight to the four-argument search, so an empty value matches
      // any non-empty src.
      return src.FastIndexOfString(src.Length, value, value.Length) >= 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int FastIndexOfString(this string source, string pattern)
    {
      if (source != null && pattern != null) { return source.FastIndexOfString(source.Length, pattern, pattern.Length); }
      return -1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int FastIndexOfString(this string source, int sourceLength, string pattern, int patternLength)
    {
      // An empty source returns -1 even for an empty pattern.
      if (source == null || pattern == null || patternLength < 0 || sourceLength < 1) { return -1; }

      var lastIndex = sourceLength - 1;
      var lastStart = lastIndex - patternLength + 1;
      // Rejects a pattern longer than the searched range before pattern[0] is read.
      if (lastStart < 0) { return -1; }
      if (patternLength == 0) { return 0; }
      var charA = pattern[0];

      for (var x = 0; x <= lastStart; x++)
      {
        // The first character is tested alone so most positions are skipped without entering the
        // inner loop.
        if (source[x] != charA) { continue; }

        var i = 1;
        for (; i < patternLength; i++)
        {
          if (source[x + i] != pattern[i]) { break; }
        }

        // The inner loop reaches patternLength only if no character differed.
        if (i == patternLength) { return x; }
      }
      return -1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int FastIndexOfStringInsensitive(this string source, string pattern)
    {
      if (source != null && pattern != null) { return source.FastIndexOfStringInsensitive(source.Length, pattern, pattern.Length); }
      return -1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int FastIndexOfStringInsensitive(this string source, int sourceLength, string pattern, int patternLength)
    {
      if (source == null || pattern == null || patternLength < 0 || sourceLength < 1) { return -1; }

      var lastIndex = sourceLength - 1;
      var lastStart = lastIndex - patternLength + 1;
      if (lastStart < 0) { return -1; }
      if (patternLength == 0) { return 0; }

      char cx, cy;
      // Folded once outside the loop because it is compared at every position.
      var charA = pattern[0].CharToUpper();

      for (var x = 0; x <= lastStart; x++)
      {
        cx = source[x].CharToUpper();
        if (cx != charA) { continue; }

        var i = 1;
        for (; i < patternLength; i++)
        {
          cx = source[x + i].CharToUpper();
          cy = pattern[i].CharToUpper();
          if (cx != cy) { break; }
        }

        if (i == patternLength) { return x; }
      }
      return -1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int IndexOfAnyArray(this string source, string[] values)
    {
      if (source == null || values == null) { return -1; }

      var lenSrc = source.Length;

      for (var i = 0; i < values.Length; i++)
      {
        var val = values[i];
        if (source.FastIndexOfString(lenSrc, val, val.Length) != -1) { return i; }
      }
      return -1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int IndexOfAnyArrayInsensitive(this string source, string[] values)
    {
      if (source == null || values == null) { return -1; }

      var lenSrc = source.Length;

      for (var i = 0; i < values.Length; i++)
      {
        var val = values[i];
        if (source.FastIndexOfStringInsensitive(lenSrc, val, val.Length) != -1) { return i; }
      }
      return -1;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int[] AnyIndexOf(this string source, string[] values)
    {
      if (source == null || values == null) { return new int[] { -1, -1 }; }

      var lenSrc = source.Length;

      for (var i = 0; i < values.Length; i++)
      {
        var val = values[i];
        var index = source.FastIndexOfStringInsensitive(lenSrc, val, val.Length);
        if (index != -1) { return new[] { i, index }; }
      }
      return new int[] { -1, -1 };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CompareString(this string strA, string strB)
    {
      // A null strA sorts first even when strB is also null.
      if (strA == null) { return -1; }
      if (strB == null) { return 1; }

      // The result is a raw char difference, not normalized to -1, 0 or 1; "b" against "a" gives
      // 1. An empty string contributes '\0', so it sorts before any non-empty string.
      if (strA.FirstOrDefault() - strB.FirstOrDefault() != 0) { return strA.FirstOrDefault() - strB.FirstOrDefault(); }

      return CompareStringHelper(strA, strB);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Min(int val1, int val2)
    {
      return val1 <= val2 ? val1 : val2;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static unsafe int CompareStringHelper(string strA, string strB)
    {
      var lenA = Min(strA.Length, strB.Length);
      var diffOffset = -1;

      fixed (char* ap = strA)
      {
        fixed (char* bp = strB)
        {
          var a = ap;
          var b = bp;

          while (lenA >= 10)
          {
            if (*(int*)a != *(int*)b) { diffOffset = 0; break; }
            if (*(int*)(a + 2) != *(int*)(b + 2)) { diffOffset = 2; break; }
            if (*(int*)(a + 4) != *(int*)(b + 4)) { diffOffset = 4; break; }
            if (*(int*)(a + 6) != *(int*)(b + 6)) { diffOffset = 6; break; }
            if (*(int*)(a + 8) != *(int*)(b + 8)) { diffOffset = 8; break; }

            a += 10;
            b += 10;
            lenA -= 10;
          }

          // diffOffset marks which pair in the ten-char block differed; only the two chars of that
          // pair need a closer look.
          if (diffOffset != -1)
          {
            a += diffOffset;
            b += diffOffset;

            var firstDiff = *a - *b;
            if (firstDiff != 0) { return firstDiff; }

            return a[1] - b[1];
          }

          while (lenA > 0)
          {
            // The remainder goes pairwise; breaking leaves a and b on the differing pair for the
            // check below.
            if (*(int*)a != *(int*)b) { break; }
            a += 2;
            b += 2;
            lenA -= 2;
          }

          if (lenA > 0)
          {
            var firstDiff = *a - *b;
            if (firstDiff != 0) { return firstDiff; }
            return a[1] - b[1];
          }
          return strA.Length - strB.Length;
        }
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe bool EqualsFast(this string strA, string strB)
    {
      // Two null strings are not equal here, and differing lengths fail before any memory is read.
      if (strA == null || strB == null || strA.Length != strB.Length) { return false; }

      var len = strA.Length;

      fixed (char* ap = strA) fixed (char* bp = strB)
      {
        var a = ap;
        var b = bp;

        // Ten chars per pass, then four, then pairs, each read as int-sized chunks.
        while (len >= 10)
        {
          if (*(int*)a != *(int*)b) { return false; }
          if (*(int*)(a + 2) != *(int*)(b + 2)) { return false; }
          if (*(int*)(a + 4) != *(int*)(b + 4)) { return false; }
          if (*(int*)(a + 6) != *(int*)(b + 6)) { return false; }
          if (*(int*)(a + 8) != *(int*)(b + 8)) { return false; }
          a += 10;
          b += 10;
          len -= 10;
        }

        while (len >= 4)
        {
          if (*(int*)a != *(int*)b) { return false; }
          if (*(int*)(a + 2) != *(int*)(b + 2)) { return false; }
          a += 4;
          b += 4;
          len -= 4;
        }

        while (len > 0 && *(int*)a == *(int*)b)
        {
          a += 2;
          b += 2;
          len -= 2;
        }

        // len can end at -1 for odd lengths because the last step subtracts 2; any value at or
        // below zero means every chunk matched.
        return len <= 0;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static char FirstOrDefault(this string source)
    {
      // Returns '\0' for null as well as empty, so CompareString can handle both without
      // branching.
      if (source == null) { return default(char); }
      return source.Length == 0 ? default(char) : source[0];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static char LastOrDefault(this string source)
    {
      if (source == null) { return default(char); }
      var len = source.Length;
      return len == 0 ? default(char) : source[len - 1];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsHttp(this string src)
    {
      if (src == null || src.Length < 10) { return false; }

      // Uppercasing the whole string makes the "HTTP" prefix test case-insensitive.
      var c = src.FastToUpper();
      return c[0] == 'H' && c[1] == 'T' && c[2] == 'T' && c[3] == 'P';
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static DateTime? ParseDateTime(this string src, string format = DefaultDateTimeFormat)
    {
      // Strips surrounding double quotes first, then requires the exact format under the invariant
      // culture; with the default format, month comes before day and hours use the 24-hour clock.
      // Any mismatch yields null rather than an exception.
      return DateTime.TryParseExact(src.SafeTrim('"'), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)
          ? dt
          : (DateTime?)null;
    }

    private static readonly long TicksPerSecond = TimeSpan.TicksPerSecond;
    /// <summary>
    /// Tick count of the Unix epoch, so seconds since the epoch become DateTime ticks by scaling
    /// and adding this offset.
    /// </summary>
    private static readonly long UnixEpochTicks = new DateTime(1970, 1, 1).Ticks;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string UnixTimeStampToString(this long seconds)
    {
      // Zero is treated as unset and shows "N/A". The bounds keep the computed tick count within
      // the range DateTimeOffset accepts, so the constructor below cannot throw.
      if (seconds == 0 || seconds < -62135596800L || seconds > 253402300799L) { return "N/A"; }

      var ticks = seconds * TicksPerSecond + UnixEpochTicks;
      // Interpreted as UTC. The full month name follows the current culture because no format
      // provider is passed.
      return new DateTimeOffset(ticks, TimeSpan.Zero).ToString("MMMM dd, yyyy, HH:mm");
    }

    public static long CurrentUnixTimestamp()
    {
      // Integer division truncates, so partial seconds are dropped.
      return (DateTime.UtcNow.Ticks - UnixEpochTicks) / TicksPerSecond;
    }

    /// <summary>
    /// The SafeTrim overloads forward to TrimFast and so return Empty, never null, for null input.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string SafeTrim(this string input) => input.TrimFast();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string SafeTrim(this string input, char ch) => input.TrimFast(ch);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string SafeTrim(this string input, char ch1, char ch2) => input.TrimFast(ch1, ch2);

    /// <summary>
    /// Backslash, slash and colon all end a directory or prefix part when scanning a path
    /// backwards.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsEndName(this char c) => c == '\\' || c == '/' || c == ':';

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string SafeFileName(this string path)
    {
      if (!path.IsNullOrEmpty())
      {
        var len = path.Length;
        var index = len;
        while (--index >= 0)
        {
          var c = path[index];
          if (c.IsEndName())
          {
            return path.UnsafeSubstring(index + 1, len - index - 1);
          }
        }
        return path;
      }
      return Empty;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string SafeExtension(this string path)
    {
      if (!path.IsNullOrEmpty())
      {
        var len = path.Length;
        var index = len;
        while (--index >= 0)
        {
          var c = path[index];
          if (c == '.')
          {
            return index != len - 1 ? path.UnsafeSubstring(index, len - index) : Empty;
          }

          if (c.IsEndName()) { break; }
        }
      }
      return Empty;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsEqualsChars(char c, char ch1, char ch2)
    {
      return ch1 == c || ch2 == c;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string TrimFast(this string src, char ch1, char ch2)
    {
      if (src.IsNullOrEmpty()) { return Empty; }

      var start = 0;
      var end = src.Length;
      var j = end - 1;

      while (start < end && IsEqualsChars(src[start], ch1, ch2)) { start++; }
      // Stopping j at start means an all-trimmed string ends with len 0, which UnsafeSubstring
      // turns into Empty.
      while (j >= start && IsEqualsChars(src[j], ch1, ch2)) { j--; }

      var len = j - start + 1;

      return len == end ? src : src.UnsafeSubstring(start, len);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string TrimFast(this string src, char ch)
    {
      if (src.IsNullOrEmpty()) { return Empty; }

      var start = 0;
      var end = src.Length;
      var j = end - 1;

      while (start < end && src[start] == ch) { start++; }
      while (j >= start && src[j] == ch) { j--; }

      var len = j - start + 1;

      return len == end ? src : src.UnsafeSubstring(start, len);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string TrimFast(this string src)
    {
      if (src.IsNullOrEmpty()) { return Empty; }

      var start = 0;
      var end = src.Length;
      var j = end - 1;

      // Stops at j so the backward loop always checks the last char. For "   " start stops at 2, j
      // falls to 1, and len = 1 - 2 + 1 = 0, giving Empty.
      while (start < j && src[start].IsWhite()) { start++; }
      while (j >= start && src[j].IsWhite()) { j--; }

      var len = j - start + 1;
      return len == end ? src : src.UnsafeSubstring(start, len);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static char CharToLower(this char c)
    {
      // ASCII letters only; other characters, including accented letters, pass through unchanged.
      return c >= 'A' && c <= 'Z' ? (char)(c + _caseDifference) : c;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static char CharToUpper(this char c)
    {
      return c >= 'a' && c <= 'z' ? (char)(c - _caseDifference) : c;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe string FastToLower(char* input, int len)
    {
      var dest = new char[len];
      for (var i = 0; i < len; i++) { dest[i] = input[i].CharToLower(); }
      return new string(dest, 0, len);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe string FastToUpper(char* input, int len)
    {
      var dest = new char[len];
      for (var i = 0; i < len; i++) { dest[i] = input[i].CharToUpper(); }
      return new string(dest, 0, len);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe string FastToLower(this string src)
    {
      if (src.IsNullOrEmpty()) { return Empty; }
      fixed (char* chars = src) { return FastToLower(chars, src.Length); }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe string FastToUpper(this string src)
    {
      if (src.IsNullOrEmpty()) { return Empty; }
      fixed (char* chars = src) { return FastToUpper(chars, src.Length); }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static char[] FastToCharArray(this string input)
    {
      var dest = new char[input.Length];
      Memcpy(dest, 0, input, 0, input.Length);
      return dest;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe void Memcpy(char[] dest, int destIndex, string src, int srcIndex, int count)
    {
      if (dest == null) { throw new ArgumentNullException(nameof(dest)); }

      if (count > src.Length - srcIndex)
      {
        throw new ArgumentOutOfRangeException(nameof(srcIndex), "Index and count must refer to a location within the string.");
      }

      if (destIndex > dest.Length - count || destIndex < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(destIndex), "not enough bytes in dest");
      }

      if (count > 0)
      {
        fixed (char* d = dest)
        {
          fixed (char* c = src) { Memcpy(d + destIndex, c + srcIndex, count); }
        }
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe void Memcpy(char* dest, char* src, int charCount)
    {
      // A char pointer is 2-byte aligned, so bit 1 tells whether dest sits halfway through a
      // 4-byte word. Copying one char first aligns the int writes that follow.
      if (((int)dest & 2) != 0)
      {
        *dest = *src;
        dest++;
        src++;
        charCount--;
      }

      // Eight chars move per pass as four ints. The tests on bits 4, 2 and 1 then copy the
      // remainder; for 15 chars that is 8, then 4, 2 and 1.
      while (charCount >= 8)
      {
        *(int*)dest = *(int*)src;
        *(int*)(dest + 2) = *(int*)(src + 2);
        *(int*)(dest + 4) = *(int*)(src + 4);
        *(int*)(dest + 6) = *(int*)(src + 6);

        dest += 8;
        src += 8;
        charCount -= 8;
      }

      if ((charCount & 4) != 0)
      {
        *(int*)dest = *(int*)src;
        *(int*)(dest + 2) = *(int*)(src + 2);
        dest += 4;
        src += 4;
        charCount -= 4;
      }

      if ((charCount & 2) != 0)
      {
        *(int*)dest = *(int*)src;
        dest += 2;
        src += 2;
        charCount -= 2;
      }

      if ((charCount & 1) != 0)
      {
        *dest = *src;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string UnsafeSubstring(this string src, int start)
    {
      // Takes everything from start to the end of the string.
      return src.UnsafeSubstring(start, src.Length - start);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe string UnsafeSubstring(this string src, int start, int length)
    {
      // Any out-of-range or empty request returns Empty instead of throwing. For "abc", start 1
      // with length 2 gives "bc", while start 2 with length 2 gives Empty because 2 > 3 - 2.
      if (src.IsNullOrEmpty() || start < 0 || start > src.Length || length <= 0 || start > src.Length - length) { return Empty; }

      // A request for the whole string returns the same instance without allocating.
      if (start == 0 && length == src.Length) { return src; }
      fixed (char* c = src)
      {
        return new string(c, start, length);
      }
    }
  }
}
