/*
 * Lets the user add effects to the selected include profile. The link button opens an effect
 * picker built from the parent profile's container factories. When the user confirms with OK, the
 * parent profile creates a container for each picked entry, and each container is appended to
 * SelectedProfile.LedContainers.
 */
namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    public partial class LedIncludeProfileEditor
    {
        public LedIncludeProfileEditor ()
        {
            InitializeComponent ();
        }

        private async void SHLinkButton_Click (object sender, System.Windows.RoutedEventArgs e)
        {
            var picker = new RGBDriverCommon.UI.EffectPicker (System.Windows.ViewModelExtensions.GetDataContext<MatrixContainers.Base.MatrixContainerBase> (this).ParentProfile.Settings.ContainerFactories);
            picker.OK += (s, f) =>
            {
                foreach (var i in f)
                {
                    MatrixContainers.Base.MatrixContainerBase c = System.Windows.ViewModelExtensions.GetDataContext<MatrixContainers.Base.MatrixContainerBase> (this).ParentProfile.CreateEffect (i, true);
                    System.Windows.ViewModelExtensions.GetDataContext<MatrixContainers.Base.IncludeProfileGroupContainer> (this).SelectedProfile.LedContainers.Add (c);
                }
            };
            await picker.ShowDialogWindowAsync (this);
        }

        /// <summary>
        /// UpdateTarget re-reads the bound ItemsSource each time the list opens, so the drop-down
        /// shows the source's current value and not the one read at the last binding update.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            ((System.Windows.Controls.ComboBox)sender).GetBindingExpression(System.Windows.Controls.ComboBox.ItemsSourceProperty).UpdateTarget();
        }
    }
}
