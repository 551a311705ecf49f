/*
 * Edit dialog for the UDP output's protocol. It shows an OK button under the title "Edit" and
 * exposes the output as the Output dependency property so the markup can bind to it.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericUDPV2.UI
{
    public partial class GenericUDPOutputSettingsProtocol : SHDialogContentBase
    {
        public GenericUDPOutputSettingsProtocol()
        {
            InitializeComponent();
            ShowOk = true;
            Title = "Edit";
        }

        #region Properties

        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(GenericUDPOutputV2), typeof(GenericUDPOutputSettingsProtocol), new PropertyMetadata(null));

        public GenericUDPOutputV2 Output
        {
            get => (GenericUDPOutputV2)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }

        #endregion
    }
}
