/*
 * Leonardo pin-out view for BoardExtensions.Update. The constructor gathers the PinLabel children
 * of both panels, shows both panels, indexes the labels by PinName and clears each Usage. Code
 * "leonardo" and Family "micro" let pin maps under either key apply.
 */
using System.Linq;
using System.Windows.Controls;

namespace TemplateFiller.PinoutControls
{
    /// <summary>
    /// Logique d'interaction pour Leonardo.xaml
    /// </summary>
    public partial class Leonardo : UserControl, IBoard
    {
        public Leonardo()
        {
            InitializeComponent();
            var pl = pinlabels.Children.OfType<PinLabel>().ToList();
            pl.AddRange(pinlabels2.Children.OfType<PinLabel>().ToList());
            pinlabels.Visibility = System.Windows.Visibility.Visible;
            pinlabels2.Visibility = System.Windows.Visibility.Visible;

            // ToDictionary throws if two labels in the panels share a PinName.
            PinsControls = pl.ToDictionary(i => i.PinName, i => i);
            foreach(var kvp in PinsControls)
            {
                kvp.Value.Usage = null;
            }
        }

        public System.Collections.Generic.Dictionary<string, PinLabel> PinsControls { get; }
        public string Code => "leonardo";

        public string Family => "micro";
    }
}
