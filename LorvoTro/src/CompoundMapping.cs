/*
 * Builds an integer-to-compound lookup from text entries such as "3,Soft,s", which
 * ToCompoundMapper splits into key 3, name "Soft" and code "S". ToCompound and ToCompoundName then
 * read the code or name for a key, giving null when the lookup finds nothing.
 */
using System;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace LorvoTro
{
    class CompoundMapping
    {
        Dictionary<int, Compound> Compounds;
        public static CompoundMapping ToCompoundMapper(params string[] list)
        {
            Dictionary<int, Compound> dictionary = new Dictionary<int, Compound>();
            foreach (string s in list)
            {
                // Any of ',', '-' or '=' separates the parts and empty parts are dropped, so
                // "3-Soft=s" parses the same way. An entry with fewer than three parts throws
                // IndexOutOfRangeException.
                string[] cst = s.Split(new[] { ',', '-', '=' }, StringSplitOptions.RemoveEmptyEntries);
                int v = int.Parse(cst[0].Trim());
                string c = cst[1].Trim();
                string d = cst[2].Trim().ToUpper();
                // A repeated key makes Add throw ArgumentException, so each value may appear in
                // only one entry.
                dictionary.Add(v, new Compound(c, d));
            }

            return new CompoundMapping(dictionary);
        }

        public string ToCompound(int val)
        {
            return Compounds.GetValueOrDefault(val, null)?.Code;
        }
        public string ToCompoundName(int val)
        {
            return Compounds.GetValueOrDefault(val, null)?.Name;
        }
        public CompoundMapping(Dictionary<int, Compound> compounds)
        {
            Compounds = compounds;
        }

        internal class Compound
        {
            public Compound(string name, string code)
            {
                Name = name;
                Code = code;
            }

            public string Name { get; }
            public string Code { get; }
        }
    }
}
