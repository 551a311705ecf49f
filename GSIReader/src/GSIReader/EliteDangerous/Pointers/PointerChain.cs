/*
 * Holds named pointer chains for each game. A PointerChain is a name plus an ordered offset list,
 * and GamePointers indexes its chains by name without regard to case. The reader picks one
 * GamePointers by GameName, then calls TryGetChain with each telemetry field name and passes the
 * resulting offsets to the memory reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GSIReader.EliteDangerous.Pointers
{
    public sealed class PointerChain
    {
        public string Name { get; private set; }
        public List<ulong> Offsets { get; private set; }

        public PointerChain(string name, IEnumerable<ulong> offsets)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("name is required", nameof(name));

            Name = name;
            // Copies the offsets into a new list; a null sequence becomes an empty chain.
            Offsets = new List<ulong>(offsets ?? Enumerable.Empty<ulong>());
        }

        public override string ToString()
        {
            // Example output: Speed: [0x10, 0x2A8].
            return $"{Name}: [{string.Join(", ", Offsets.Select(o => $"0x{o:X}"))}]";
        }
    }

    public sealed class GamePointers
    {
        public string GameName { get; private set; }

        private readonly Dictionary<string, PointerChain> _chains;

        public GamePointers(string gameName, IEnumerable<PointerChain> chains)
        {
            if (string.IsNullOrWhiteSpace(gameName)) throw new ArgumentException("gameName is required", nameof(gameName));

            GameName = gameName;
            // Names that differ only in case collide, and ToDictionary throws ArgumentException on
            // such a duplicate.
            _chains = (chains ?? Enumerable.Empty<PointerChain>())
                .ToDictionary(c => c.Name, c => c, StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerable<string> ChainNames => _chains.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase);
        public IEnumerable<PointerChain> Chains => _chains.Values;

        public bool TryGetChain(string name, out PointerChain chain) =>
            _chains.TryGetValue(name, out chain);

        public PointerChain this[string name]
        {
            get
            {
                // Unlike TryGetChain, a missing name throws, and the message names both the chain
                // and the game.
                if (!_chains.TryGetValue(name, out var c))
                    throw new KeyNotFoundException($"Pointer chain '{name}' not found in game '{GameName}'.");
                return c;
            }
        }
    }
}
