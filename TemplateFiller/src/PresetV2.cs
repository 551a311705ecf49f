/*
 * Holds a saved preset: the template entries plus port, board, title and naming settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TemplateFiller
{
    public class PresetV2
    {
        public string Version = "2";
        public List<TemplateEntry> Content { get; set; }
        public string SerialPort { get; set; }
        public string BoardId { get; set; }
        public string Title { get; set; }
        public double CustomPid { get; set; } = 1000;
        public bool UseCustomName { get; set; } = false;

        /// <summary>
        /// Compares only entries that exist in both presets by Name, using the first match in the
        /// target. Entries missing from either side never cause a mismatch, so an empty source
        /// always compares equal.
        /// </summary>
        public static bool ArePresetsEquals(PresetV2 sourcePreset, PresetV2 targetPreset)
        {
            foreach(var item in sourcePreset.Content)
            {
                var t = targetPreset.Content.FirstOrDefault(i => i.Name == item.Name);
                if(t != null && Convert.ToString(t.Value, System.Globalization.CultureInfo.InvariantCulture) != Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
