/*
 * A user control with no logic of its own beyond loading its XAML layout in the constructor.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for SelectedItemPreview.xaml
    /// </summary>
    public partial class SelectedItemPreview : System.Windows.Controls.UserControl
    {
        public SelectedItemPreview()
        {
            InitializeComponent();
        }
    }
}
