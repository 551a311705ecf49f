/*
 * Computes the path to `path` relative to `relativeTo`, after both are made absolute with
 * Path.GetFullPath. The public overload always passes OrdinalIgnoreCase through
 * GetDefaultComparison. The private overload rejects null or empty inputs. It returns the full
 * `path` unchanged when the first helper check fails or the common length is zero. Otherwise it
 * builds the result in a StringBuilder from a prefix string, repeated for matching characters of
 * `relativeTo` past the common length, followed by the tail of `path`.
 */
using System;
using System.Text;

namespace System.IO
{
    public static class PathNetCore
    {
        /// <summary>
        /// Only DirectorySeparatorChar is read in this class, as the character written between
        /// parts of the result.
        /// </summary>
        public static readonly char DirectorySeparatorChar = '\\',
        AltDirectorySeparatorChar = '/',
        VolumeSeparatorChar = ':',
        PathSeparator = ';';

        /// <summary>
        /// Null or empty arguments throw ArgumentNullException from the private overload rather
        /// than ArgumentException.
        /// </summary>
        public static string GetRelativePath( string relativeTo, string path )
        {
            return GetRelativePath(relativeTo, path, GetDefaultComparison());
        }

        /// <summary>
        /// GetRelativePath passes true as the flag to the common-length helper only when this
        /// returns OrdinalIgnoreCase.
        /// </summary>
        internal static StringComparison GetDefaultComparison() => StringComparison.OrdinalIgnoreCase;
        private static string GetRelativePath( string relativeTo, string path, StringComparison comparisonType )
        {
            if ( string.IsNullOrEmpty( relativeTo ) )
            {
                throw new ArgumentNullException(f.du.쳺());
            }
            if ( string.IsNullOrEmpty( path ) )
            {
                throw new ArgumentNullException(f.du.촇());
            }

            // Both inputs are normalized before any index arithmetic, so relative inputs are
            // resolved against the current directory first.
            relativeTo = Path.GetFullPath( relativeTo );
            path = Path.GetFullPath( path );

            if ( !촓.쳙.촮(relativeTo, path, comparisonType) )
            {
                return path; // do what .NET Core did
            }

            var commonLength = 촓.쳙.촮(relativeTo, path, comparisonType == StringComparison.OrdinalIgnoreCase);
            if ( commonLength == 0 )
            {
                return path; // do what .NET Core did
            }

            // The length drops by one when the helper check on the whole string holds, so a
            // trailing form and a bare form compare equal below.
            var relativeToLength = relativeTo.Length;
            if ( 촓.쳙.촓(relativeTo) )
            {
                relativeToLength--;
            }

            var pathEndsInSeparator = 촓.쳙.촓(path);
            var pathLength = path.Length;
            if ( pathEndsInSeparator )
            {
                pathLength--;
            }

            // Equal trimmed lengths with commonLength covering all of relativeTo means both name the same
            // location.
            if ( relativeToLength == pathLength && commonLength >= relativeToLength )
            {
                return f.du.쳞();
            }

            var sb = new StringBuilder();
            int length;
            // When `relativeTo` runs past the shared part, one copy of the prefix string is
            // written first, and the loop starts at commonLength + 1.
            if ( commonLength < relativeToLength )
            {
                sb.Append(f.du.촯());
                // Each match after commonLength adds one more segment to the result.
                for ( int i = commonLength + 1; i < relativeToLength; i++ )
                {
                    if ( 촓.쳙.촮(relativeTo[i]) )
                    {
                        sb.Append(DirectorySeparatorChar);
                        sb.Append(f.du.촯());
                    }
                }
            }
            else if ( 촓.쳙.촮(path[commonLength]) )
            {
                // The matching character at commonLength is skipped, so the copied tail of `path`
                // does not begin with it.
                commonLength++;
            }

            // Characters of path left after commonLength, e.g. pathLength 10 and commonLength 4 gives 6.
            length = pathLength - commonLength;
            // The trailing character trimmed earlier is added back, e.g. path length 10 trimmed to
            // 9 with commonLength 4 gives 5, then 6.
            if ( pathEndsInSeparator )
            {
                length++;
            }

            if ( length > 0 )
            {
                // A separator is written only between parts, so a tail with no prefix comes back
                // without a leading separator.
                if ( sb.Length > 0 )
                {
                    sb.Append(DirectorySeparatorChar);
                }
                sb.Append(path, commonLength, length);
            }
            return sb.ToString();
        }
    }
}
