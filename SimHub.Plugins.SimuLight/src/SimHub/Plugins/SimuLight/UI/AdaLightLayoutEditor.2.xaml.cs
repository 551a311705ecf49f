/*
 * Provides dialog content titled "Edit layout"; the constructor loads the XAML-defined component
 * and turns on the dialog's OK button.
 */
using SimHub.Plugins.UI;

namespace Simhub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for AdaLightLayoutEditor.xaml
    /// </summary>
    public partial class AdaLightLayoutEditor : SHDialogContentBase
    {
        public override string Title => "Edit layout";
        public AdaLightLayoutEditor()
        {
            InitializeComponent();
            ShowOk = true;


        }

        
    }
}
