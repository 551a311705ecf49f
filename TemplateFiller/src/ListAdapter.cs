/*
 * Presents an entry as a choice from a list; Value is the chosen string, written straight to the
 * entry without parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TemplateFiller
{
    public class ListAdapter : AdapterBase
    {
        public ListAdapter(TemplateEntry entry) : base(entry)
        {
        }

        /// <summary>
        /// ListValues holds "key,value;key,value" pairs. Each pair is split at its commas, only the
        /// first two parts are kept, and the list is rebuilt on every read.
        /// </summary>
        public List<KeyValuePair<string, string>> Values => this.entry.ListValues.Split(';').Select(i => new KeyValuePair<string, string>(i.Split(',')[0], i.Split(',')[1]))
            .ToList();

        public int Min => entry.Min;

        public int? Max => entry.Max;

        public string Value
        {
            get => this.entry.Value;
            set
            {
                if (string.Equals(Value, value, System.StringComparison.Ordinal)) return;
                this.entry.Value = value;
                RaisePropertyChanged(PropertyChangeArgs.Value);
            }
        }
    }
}
