/*
 * Micro pin-out view for BoardExtensions.Update. It indexes the PinLabel children of its single
 * panel by PinName and clears their Usage.
 */
using System.Linq;
using System.Windows.Controls;

namespace TemplateFiller.PinoutControls
{
    /// <summary>
    /// Logique d'interaction pour Micro.xaml
    /// </summary>
    public partial class Micro : UserControl, IBoard
    {
        public Micro()
        {
            InitializeComponent();
            var pl = pinlabels.Children.OfType<PinLabel>().ToList();

            PinsControls = pl.ToDictionary(i => i.PinName, i => i);
            foreach (var kvp in PinsControls)
            {
                kvp.Value.Usage = null;
            }
        }

        public System.Collections.Generic.Dictionary<string, PinLabel> PinsControls { get; }
        /// <summary>
        /// Code and Family are both "micro", so a map keyed "micro" also applies to Leonardo
        /// through its Family.
        /// </summary>
        public string Code => "micro";

        public string Family => "micro";
    }
}
