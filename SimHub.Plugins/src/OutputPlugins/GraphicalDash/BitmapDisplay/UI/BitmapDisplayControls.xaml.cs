/*
 * Device-controls dialog content: the title comes from SLoc under key BitmapDisplayControls_Title,
 * with "DEVICE CONTROLS" as the fallback, and the constructor loads the XAML layout before
 * enabling the OK button.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PropertyChanged;
using SimHub.Plugins.UI;
using WelraLix;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.UI
{
    /// <summary>
    /// Logique d'interaction pour BitmapDisplayControls.xaml
    /// </summary>
    public partial class BitmapDisplayControls : SHDialogContentBase
    {
        public override string Title => SLoc.GetValue("BitmapDisplayControls_Title", "DEVICE CONTROLS");

        public BitmapDisplayControls()
        {
            InitializeComponent();

            ShowOk = true;
        }
    }
}
