/*
 * Checks the string helpers: ordinal and case-insensitive search, ordering and equality with null
 * handling, and trimming of chosen chars. It also covers ASCII-only case changes, file name and
 * extension splitting on both separator kinds, MAC and portal checks, and fixed-format dates and
 * Unix times.
 */
using System;
using System.Globalization;
using System.Threading;
using libmpv.Extensions;
using Xunit;

namespace Tests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void SearchFindsFirstPosition()
        {
            // The first of two matches wins.
            Assert.Equal(6, "Hello World World".FastIndexOfString("World"));
            // Plain search is case-sensitive.
            Assert.Equal(-1, "Hello World".FastIndexOfString("world"));
            Assert.Equal(6, "Hello World".FastIndexOfStringInsensitive("wORLD"));
            // A pattern longer than the text finds nothing.
            Assert.Equal(-1, "Hi".FastIndexOfString("Hi!"));
            // An empty pattern matches at 0.
            Assert.Equal(0, "Hi".FastIndexOfString(""));
            Assert.Equal(-1, ((string)null).FastIndexOfString("a"));
            Assert.True("a.mkv".ContainsString(".mkv"));

            var values = new[] { "mp4", "MKV" };
            // Case-sensitive, so "MKV" misses ".mkv".
            Assert.Equal(-1, "movie.mkv".IndexOfAnyArray(values));
            // The result is the index of the matching value in the array, not its position in the
            // text.
            Assert.Equal(1, "movie.mkv".IndexOfAnyArrayInsensitive(values));
            // The pair is the matching value's index and where it starts in the text.
            Assert.Equal(new[] { 1, 6 }, "movie.mkv".AnyIndexOf(values));
            Assert.Equal(new[] { -1, -1 }, "movie.avi".AnyIndexOf(values));
        }

        [Fact]
        public void CompareAndEquality()
        {
            Assert.Equal(0, "abcdefghijklm".CompareString("abcdefghijklm"));
            // Strings longer than a few chars are compared up to the first differing char.
            Assert.True("abcdefghijklm".CompareString("abcdefghijkln") < 0);
            Assert.True("abcdefghiZ".CompareString("abcdefghiA") > 0);
            Assert.True("abc".CompareString("abd") < 0);
            // A prefix sorts before the longer string.
            Assert.True("ab".CompareString("abc") < 0);
            Assert.True("b".CompareString("a") > 0);
            // Two nulls compare as less, not equal.
            Assert.True(((string)null).CompareString(null) < 0);
            Assert.True("a".CompareString(null) > 0);

            Assert.True("abcdefghijklm".EqualsFast("abcdefghijklm"));
            Assert.False("abcdefghijklm".EqualsFast("abcdefghijklx"));
            Assert.False("abcdefghijklm".EqualsFast("Abcdefghijklm"));
            Assert.False("abc".EqualsFast("abcd"));
            // Null never equals null here.
            Assert.False(((string)null).EqualsFast(null));
        }

        [Fact]
        public void Trimming()
        {
            Assert.Equal("a b", "  a b \t".TrimFast());
            // All-whitespace trims to empty.
            Assert.Equal("", "   ".TrimFast());
            // Each listed char is stripped from both ends, quotes and spaces alike.
            Assert.Equal("42", "\" 42 \"".SafeTrim('"', ' '));
            Assert.Equal("x", "--x-".SafeTrim('-'));
            // Null gives an empty string.
            Assert.Equal("", ((string)null).SafeTrim());
            Assert.True(" \t".IsNullOrWhiteSpace());
            Assert.False(" a".IsNullOrWhiteSpace());
        }

        [Fact]
        public void CaseChangesAsciiLettersOnly()
        {
            // Only a to z change case; the accented letter is left as is.
            Assert.Equal("ABC-Z\u00e9", "abc-Z\u00e9".FastToUpper());
            Assert.Equal("abc-z\u00c9", "ABC-z\u00c9".FastToLower());
            // The http check ignores the case of the scheme.
            Assert.True("hTTp://a.b".IsHttp());
            Assert.False("ftp://a.bc".IsHttp());
        }

        [Fact]
        public void FileNameAndExtensionOfPath()
        {
            // Backslash and slash both count as folder separators.
            Assert.Equal("file.mkv", @"C:\videos\file.mkv".SafeFileName());
            Assert.Equal("b.tar.gz", "/a/b.tar.gz".SafeFileName());
            Assert.Equal("nofolder", "nofolder".SafeFileName());
            // Only the text from the last dot counts.
            Assert.Equal(".gz", "/a/b.tar.gz".SafeExtension());
            // A dot in a folder name is not an extension.
            Assert.Equal("", "/dir.d/file".SafeExtension());
            // A trailing dot yields an empty extension.
            Assert.Equal("", "file.".SafeExtension());
        }

        [Fact]
        public void MacAndPortalChecks()
        {
            // Six colon-separated hex pairs, letters in either case; dashes fail.
            Assert.True("00:1A:79:aB:cd:EF".IsValidMac());
            Assert.False("00-1A-79-aB-cd-EF".IsValidMac());
            Assert.False(((string)null).IsValidMac());
            Assert.True("http://portal.example/c/".IsValidPortal());
            Assert.False("ftp://portal.example".IsValidPortal());
            Assert.False("".IsValidPortal());
        }

        [Fact]
        public void DatesAndUnixTime()
        {
            // Only month/day/year with a 24-hour time is read; quotes around it are ignored.
            Assert.Equal(new DateTime(2023, 12, 31, 23, 59, 58), "\"12/31/2023 23:59:58\"".ParseDateTime());
            // ISO dates are not accepted.
            Assert.Null("2023-12-31".ParseDateTime());
            Assert.Null(((string)null).ParseDateTime());

            var culture = Thread.CurrentThread.CurrentCulture;
            // The month name comes from the current culture, so it is pinned for the check and
            // restored in finally.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // 86400 seconds is one day after the epoch.
                Assert.Equal("January 02, 1970, 00:00", 86400L.UnixTimeStampToString());
                // Zero is shown as N/A.
                Assert.Equal("N/A", 0L.UnixTimeStampToString());
                // One second past what DateTime can hold is shown as N/A.
                Assert.Equal("N/A", 253402300800L.UnixTimeStampToString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
