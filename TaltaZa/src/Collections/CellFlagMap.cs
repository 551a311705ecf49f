/*
 * Stores a boolean per (x, y) cell under the string key "x,y"; unset cells read false, and writing
 * false still adds an entry.
 */
using System.Collections.Generic;

namespace TaltaZa.Collections
{
    class CellFlagMap
    {
        Dictionary<string, bool> _flags = new Dictionary<string, bool>();
        public bool this[int x, int y]
        {
            get => _flags.TryGetValue(string.Format("{0},{1}", x, y), out bool b) ? b : false;
            set => _flags[string.Format("{0},{1}", x, y)] = value;
        }
    }
}
