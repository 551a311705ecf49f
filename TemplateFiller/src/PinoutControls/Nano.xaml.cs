/*
 * Nano pin-out view for BoardExtensions.Update. It indexes its panel's PinLabel children by
 * PinName and clears their Usage.
 */
using System.Linq;
using System.Windows.Controls;

namespace TemplateFiller.PinoutControls
{
    /// <summary>
    /// Logique d'interaction pour Nano.xaml
    /// </summary>
    public partial class Nano : UserControl, IBoard
    {
        public Nano()
        {
            InitializeComponent();
            var pl = pinlabels.Children.OfType<PinLabel>().ToList();

            PinsControls = pl.ToDictionary(i => i.PinName, i => i);
            foreach (var kvp in PinsControls)
            {
                kvp.Value.Usage = null;
            }
        }

        public string Code => "nano";

        public System.Collections.Generic.Dictionary<string, PinLabel> PinsControls { get; }
        /// <summary>
        /// Family "328" is shared with Uno, so family-level pin maps apply to both boards.
        /// </summary>
        public string Family => "328";
    }
}
