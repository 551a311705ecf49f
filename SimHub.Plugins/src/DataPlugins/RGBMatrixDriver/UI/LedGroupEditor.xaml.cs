/*
 * Editor for a container group. Its button opens an effect picker that lists the factories from
 * the parent profile's settings. The DataContext must be both a MatrixContainerBase and an
 * IMatrixContainerGroup.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedGroupEditor.xaml
    /// </summary>
    public partial class LedGroupEditor : UserControl
    {
        public LedGroupEditor()
        {
            InitializeComponent();
        }

        private async void SHLinkButton_Click(object sender, RoutedEventArgs e)
        {
            var picker = new RGBDriverCommon.UI.EffectPicker(this.GetDataContext<MatrixContainerBase>().ParentProfile.Settings.ContainerFactories);
            // For each item picked, the parent profile creates an effect, which is then appended
            // to the group's LedContainers.
            picker.OK+=(s,f) =>
            {
                foreach (var item in f)
                {
                    var effect = this.GetDataContext<MatrixContainerBase>().ParentProfile.CreateEffect(item, true);
                    this.GetDataContext<IMatrixContainerGroup>().LedContainers.Add(effect);
                }
            };
            await picker.ShowDialogWindowAsync(this);
        }
    }
}
