using System.Windows;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// The images stored in the edited dashboard; deleting one marks the model's images modified.
    /// </summary>
    public partial class DashboardImages : SHDialogContentBase
    {
        public DashboardImages()
        {
            InitializeComponent();
            ShowOk = true;
        }

        public override string Title => "Dashboard images";

        public EditorModel Model { get; set; }

        private void DeleteImage_Click(object sender, RoutedEventArgs e)
        {
            if (lstImages.SelectedItem is DashboardImage image && Model.Dashboard.Images.Remove(image))
            {
                Model.ImagesModified = true;
                lstImages.Items.Refresh();
            }
        }
    }
}
