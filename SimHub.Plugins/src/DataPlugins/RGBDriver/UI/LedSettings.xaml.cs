/*
 * Dialog content titled "LEDs Settings" that loads its XAML layout and turns on the dialog's OK
 * button. It holds no other logic.
 */
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedSettings.xaml
    /// </summary>
    public partial class LedSettings : SHDialogContentBase
    {
        public override string Title => "LEDs Settings";
        public LedSettings()
        {
            InitializeComponent();
            this.ShowOk = true;
        }
    }
}
