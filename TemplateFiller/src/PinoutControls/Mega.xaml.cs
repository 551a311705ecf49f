/*
 * Mega pin-out view for BoardExtensions.Update. The constructor gathers PinLabel children from six
 * panels into one list and makes pinlabels and pinlabels3 visible. It then indexes every label by
 * PinName and clears each Usage so no stale text shows before the first update.
 */
using System.Linq;
using System.Windows.Controls;

namespace TemplateFiller.PinoutControls
{
    /// <summary>
    /// Logique d'interaction pour Mega.xaml
    /// </summary>
    public partial class Mega : UserControl, IBoard
    {
        public Mega()
        {
            InitializeComponent();

            var pl = pinlabels2.Children.OfType<PinLabel>().ToList();
            pl.AddRange(pinlabels1.Children.OfType<PinLabel>().ToList());
            pl.AddRange(pinlabels3.Children.OfType<PinLabel>().ToList());
            pl.AddRange(pinlabels4.Children.OfType<PinLabel>().ToList());
            pl.AddRange(pinlabels5.Children.OfType<PinLabel>().ToList());
            pl.AddRange(pinlabels.Children.OfType<PinLabel>().ToList());
            pinlabels.Visibility = System.Windows.Visibility.Visible;
            pinlabels3.Visibility = System.Windows.Visibility.Visible;

            // The pin names must be unique across all six panels, or ToDictionary throws.
            PinsControls = pl.ToDictionary(i => i.PinName, i => i);
            foreach (var kvp in PinsControls)
            {
                kvp.Value.Usage = null;
            }
        }

        public System.Collections.Generic.Dictionary<string, PinLabel> PinsControls { get; }
        /// <summary>
        /// Code and Family are both "mega", so a pin map keyed "mega" matches through either
        /// lookup.
        /// </summary>
        public string Code => "mega";

        public string Family => "mega";
    }
}
