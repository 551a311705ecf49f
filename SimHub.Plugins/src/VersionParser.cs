/*
 * Parses version strings such as "1.2.3b4" into numeric parts and orders versions by packing those
 * parts into a single number. Because strings convert implicitly, Compare and CompareToVersion
 * accept plain strings.
 */
using System;
using System.Linq;

namespace SimHub.Plugins
{
    public class VersionParser
    {
        public static implicit operator VersionParser(string version)
        {
            return new VersionParser(version);
        }

        public VersionParser(string version)
        {
            Version = version;
            Major = GetVersionPart(0);
            Minor = GetVersionPart(1);
            Revision = GetVersionPart(2);
            BetaVersion = GetVersionPart(3);
        }

        private int GetVersionPart(int part)
        {
            // Text from the first underscore on is dropped, and zeros are appended so missing
            // parts read as 0. Both '.' and 'b' split the string: "1.2.3b4_x" becomes
            // "1.2.3b4.0.0.0.0", giving 1, 2, 3, 4. A non-numeric piece makes int.Parse throw.
            return (Version.Split('_').First() + ".0.0.0.0").Split(new char[]{ '.', 'b' }, StringSplitOptions.RemoveEmptyEntries).Select(i => int.Parse(i)).ToList()[part];
        }

        public string GetVersionAsString()
        {
            var version = $"{Major}.{Minor}.{Revision}";
            // A beta of 0 is left out, so "1.2.3" and "1.2.3b0" print the same.
            if (BetaVersion > 0)
                version += $"b{BetaVersion}";

            return version;
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Revision { get; private set; }
        public int BetaVersion { get; private set; }

        /// <summary>
        /// A release (beta 0) maps to 255 so it sorts after every beta of the same version: 1.2.3
        /// ranks above 1.2.3b4.
        /// </summary>
        private int BetaVersionEx => (BetaVersion == 0) ? 255 : BetaVersion;

        public string Version { get; private set; }

        private ulong ToUlong()
        {
            // Each part gets its own 8-bit field, so 1.2.3b4 packs to 0x01020304. The ordering
            // holds only while Minor, Revision and beta stay below 256.
            return ((ulong)Major << 24) + ((ulong)Minor << 16) + ((ulong)Revision << 8) + (ulong)BetaVersionEx;
        }

        public int CompareToVersion(string versionb)
        {
            return VersionParser.Compare(this,versionb);
        }

        /// <summary>
        /// Returns exactly 1, -1 or 0.
        /// </summary>
        public static int Compare(VersionParser a, VersionParser b)
        {
            var ulonga = a.ToUlong();
            var ulongb = b.ToUlong();
            if (ulonga > ulongb)
                return 1;

            if (ulonga < ulongb)
                return -1;

            return 0;
        }

    }
}
