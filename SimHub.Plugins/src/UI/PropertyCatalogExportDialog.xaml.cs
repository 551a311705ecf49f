/*
 * Asks the user which property list to export, offering two scope buttons plus cancel. Each button
 * records its scope in SelectedScope and then closes with OK, so callers read SelectedScope after
 * the dialog closes.
 */
using System.Windows;

namespace SimHub.Plugins.UI
{
    public partial class PropertyCatalogExportDialog
    {
        public PropertyCatalogExportDialog()
        {
            InitializeComponent();
            ShowCancel = true;
        }

        public override string Title => WelraLix.SLoc.GetValue("PropertyCatalogExportDialog_Title", "Export list");

        /// <summary>
        /// Stays null when the dialog closes without either button, for example on cancel, so null
        /// means nothing to export.
        /// </summary>
        internal PropertyCatalogExportScope? SelectedScope { get; private set; }

        private void CompleteCatalog_Click(object sender, RoutedEventArgs e)
        {
            SelectedScope = PropertyCatalogExportScope.CompleteCatalog;
            Close(System.Windows.Forms.DialogResult.OK);
        }

        private void CurrentView_Click(object sender, RoutedEventArgs e)
        {
            SelectedScope = PropertyCatalogExportScope.CurrentPropertyView;
            Close(System.Windows.Forms.DialogResult.OK);
        }
    }
}
