using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.MotionPresets
{
    /// <summary>
    /// One hardware preset the motion setup was built from, as MotionDevice keeps it (LastAppliedHardwarePresets) and shows it.
    /// Written from its callers (MotionDevice, MotionHardwarePresetsProvider).
    /// </summary>
    public class AppliedMotionHardwarePreset
    {
        public string PresetName { get; set; }
        public string Brand { get; set; }
        public string Name { get; set; }
        public bool UsePrimaryGeometryAsSecondary { get; set; }

        /// <summary>Looked up again from the offered presets after loading; not saved.</summary>
        [JsonIgnore]
        public BitmapImage Icon { get; set; }
    }
}
