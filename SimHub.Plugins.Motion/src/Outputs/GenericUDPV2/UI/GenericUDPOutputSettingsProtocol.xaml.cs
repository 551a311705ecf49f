/*
 * Dialog content for editing a UDP output's protocol, showing an OK button under the title "Edit".
 * The output being edited is supplied through the Output dependency property, which defaults to
 * null.
 */
using SimHub.Plugins.UI;
using System.Windows;

namespace SimHub.Plugins.Motion.Outputs.GenericUDPV2.UI
{
    public partial class GenericUDPOutputSettingsProtocol : SHDialogContentBase
    {
        public GenericUDPOutputSettingsProtocol()
        {
            InitializeComponent();
            this.ShowOk = true;
            this.Title = "Edit";
      
        }

        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(GenericUDPOutputV2), typeof(GenericUDPOutputSettingsProtocol), new PropertyMetadata(null));

        public GenericUDPOutputV2 Output
        {
            get { return (GenericUDPOutputV2)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }
    }
}
