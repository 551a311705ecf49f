// Written for the led layout editor: a named led layout (when it applies, and its ranges),
// as the editor edits, exports and imports it (.leds JSON); no file declared it.
using System.Collections.ObjectModel;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    public class LedRangeCollection
    {
        public string Name { get; set; }

        public bool IsIdle { get; set; }

        public bool IsInGame { get; set; }

        public string GameRestriction { get; set; }

        public ObservableCollection<LedRangeMapping> Mappings { get; set; } = new ObservableCollection<LedRangeMapping>();
    }

    /// <summary>
    /// One range of the layout, on the RGB leds or on the TM1638 leds.
    /// </summary>
    public class LedRangeMapping
    {
        public bool IsRGBMapping { get; set; }
    }
}
