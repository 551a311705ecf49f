/*
 * Code-behind for the device controls dialog: it loads its XAML, shows the OK button, and takes
 * its title from localized text, falling back to DEVICE CONTROLS.
 */
using SimHub.Plugins.UI;
using WelraLix;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.UI
{
    /// <summary>
    /// Logique d'interaction pour BitmapDisplayControls.xaml
    /// </summary>
    public partial class BitmapDisplayControls
    {
        public BitmapDisplayControls()
        {
            InitializeComponent();
            ShowOk = true;
        }

        public override string Title => SLoc.GetValue("BitmapDisplayControls_Title", "DEVICE CONTROLS");
    }
}
