/*
 * Loads an XML document that lists named pointer chains of numeric offsets for each game, and
 * exposes the games by case-insensitive name. The root must be <pointers>. Each child element
 * names a game, each grandchild names a chain, and the chain's Offset_<n> attributes supply its
 * offsets in ascending order of n. Offset values are tried as hex, then decimal. A value that fits
 * neither aborts the whole load with an error naming the chain and, where known, its line. Chains
 * without usable offset attributes are skipped, while a document with no games at all is rejected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace GSIReader.EliteDangerous.Pointers
{
    public sealed class PointersDocument
    {
        /// <summary>
        /// Keyed by game name, ignoring case. ToDictionary throws if two games share a name,
        /// including names that differ only in case.
        /// </summary>
        private readonly Dictionary<string, GamePointers> _games;

        private PointersDocument(IEnumerable<GamePointers> games)
        {
            _games = (games ?? Enumerable.Empty<GamePointers>())
                .ToDictionary(g => g.GameName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sorted case-insensitively on each enumeration; Games keeps dictionary order.
        /// </summary>
        public IEnumerable<string> GameNames => _games.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase);

        public IEnumerable<GamePointers> Games => _games.Values;

        public bool TryGetGame(string name, out GamePointers game)
            => _games.TryGetValue(name, out game);

        /// <summary>
        /// Unlike TryGetGame, a missing name throws KeyNotFoundException.
        /// </summary>
        public GamePointers this[string name]
        {
            get
            {
                if (!_games.TryGetValue(name, out var g))
                {
                    throw new KeyNotFoundException($"Game node '{name}' not found.");
                }
                return g;
            }
        }

        public static PointersDocument Load(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("path is required", nameof(path));
            }
            using (FileStream fs = File.OpenRead(path))
            {
                return Load(fs);
            }
        }

        public static PointersDocument Load(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            // Line info is kept so the parse errors below can report where the bad chain sits.
            XDocument xdoc = XDocument.Load(stream, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
            return Parse(xdoc);
        }

        public static PointersDocument Parse(XDocument xdoc)
        {
            if (xdoc == null)
            {
                throw new ArgumentNullException(nameof(xdoc));
            }
            XElement root = xdoc.Root;
            // The root name check ignores case, so <Pointers> is accepted.
            if (root == null || !root.Name.LocalName.Equals("pointers", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Root element <pointers> not found.");
            }

            IEnumerable<XElement> gameElements = root.Elements().Where(e => e.NodeType == XmlNodeType.Element);
            List<GamePointers> games = new List<GamePointers>();
            foreach (XElement gameEl in gameElements)
            {
                string name = gameEl.Name.LocalName.Trim();
                if (name.Length == 0)
                {
                    continue;
                }
                List<PointerChain> chains = new List<PointerChain>();
                foreach (XElement chainEl in gameEl.Elements())
                {
                    string pointerName = chainEl.Name.LocalName.Trim();
                    if (pointerName.Length == 0)
                    {
                        continue;
                    }

                    // Drops attributes that start with Offset_ but have no integer after the
                    // underscore, and orders the rest by that integer. So Offset_1="0x20" and
                    // Offset_0="0x8" give the chain [0x8, 0x20]. Gaps are allowed, and equal
                    // indices keep their attribute order.
                    List<(string Raw, int? Index)> offsets = chainEl.Attributes()
                        .Where(a => a.Name.LocalName.StartsWith("Offset_", StringComparison.OrdinalIgnoreCase))
                        .Select(a => (Raw: a.Value, Index: ParseOffsetIndex(a.Name.LocalName)))
                        .Where(x => x.Index.HasValue)
                        .OrderBy(x => x.Index.Value)
                        .ToList();

                    // A chain element with no usable offsets is left out rather than added empty.
                    if (offsets.Count == 0)
                    {
                        continue;
                    }
                    List<ulong> parsed = new List<ulong>(offsets.Count);
                    foreach ((string raw, int? idx) in offsets)
                    {
                        if (!TryParseU64HexOrDec(raw, out ulong value))
                        {
                            // A single bad value fails the whole document instead of skipping the
                            // chain.
                            string lineInfo = ((IXmlLineInfo)chainEl).HasLineInfo()
                                ? $" (near line {((IXmlLineInfo)chainEl).LineNumber}, position {((IXmlLineInfo)chainEl).LinePosition})"
                                : "";
                            throw new InvalidDataException($"Failed to parse '{pointerName}' Offset_{idx.Value} value '{raw}' as hex/decimal{lineInfo}.");
                        }
                        parsed.Add(value);
                    }
                    chains.Add(new PointerChain(pointerName, parsed));
                }
                // A game is added even when none of its chains survived.
                games.Add(new GamePointers(name, chains));
            }

            if (games.Count == 0)
            {
                throw new InvalidDataException("No game sections found under <pointers>.");
            }
            return new PointersDocument(games);
        }

        /// <summary>
        /// Parses whatever follows the first underscore: Offset_3 gives 3, Offset_-1 gives -1, and
        /// Offset_ or Offset_x give null.
        /// </summary>
        private static int? ParseOffsetIndex(string attributeName)
        {
            // Expect "Offset_<n>" (case-insensitive prefix)
            int underscore = attributeName.IndexOf('_');
            if (underscore < 0 || underscore + 1 >= attributeName.Length)
            {
                return null;
            }
            if (int.TryParse(attributeName.Substring(underscore + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
            {
                return n;
            }
            return null;
        }

        /// <summary>
        /// Strips an optional 0x prefix and every space, then parses, so '0x7F 00' becomes 7F00,
        /// that is 32512. Because hex is tried first, digits-only text such as '100' is read as hex
        /// and gives 256. The decimal attempt only succeeds for text that hex rejects, such as
        /// '+5'. Text that is empty after stripping fails both attempts.
        /// </summary>
        private static bool TryParseU64HexOrDec(string text, out ulong value)
        {
            value = 0UL;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            string s = text.Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring(2);
            }
            s = s.Replace(" ", "");
            // Try hex first because the canonical form uses 0x
            if (ulong.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }
            return ulong.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }
}
