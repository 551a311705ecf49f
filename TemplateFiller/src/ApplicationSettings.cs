/*
 * Holds the last used preset and a list of recent upload presets; the list starts empty and cannot
 * be replaced, only filled.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TemplateFiller
{
    public class ApplicationSettings
    {
        public PresetV2 LastPreset { get; set; }
        public List<PresetV2> RecentUploads { get; } = new List<PresetV2>();
    }
}
