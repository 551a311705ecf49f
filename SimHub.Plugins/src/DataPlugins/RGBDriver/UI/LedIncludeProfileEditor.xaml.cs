/*
 * Code-behind for an include-profile group editor. A link button opens an effect picker and adds
 * each picked effect to the group's selected profile. A combo box reloads its items whenever its
 * dropdown opens.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Settings;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.UI;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;

using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedIncludeProfileEditor.xaml
    /// </summary>
    public partial class LedIncludeProfileEditor : UserControl
    {
        public LedIncludeProfileEditor()
        {
            InitializeComponent();
        }

        private async void SHLinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The picker lists the container factories of the profile that owns the current
            // DataContext. OK hands the picked factories to the handler below, which is attached
            // before the dialog is shown.
            EffectPicker ep = new EffectPicker(this.GetDataContext<LedsContainerBase>().ParentProfile.Settings.ContainerFactories);
            ep.OK += (s, f) =>
            {
                foreach (var factory in f)
                {
                    // The owning profile creates each effect, and the effect is then stored in the
                    // LedContainers list of the group's SelectedProfile.
                    var newlight = this.GetDataContext<LedsContainerBase>().ParentProfile.CreateEffect(factory, true);
                    this.GetDataContext<IncludeProfileGroupContainer>().SelectedProfile.LedContainers.Add(newlight);
                }
            };
            await ep.ShowDialogWindowAsync(this);
        }

        /// <summary>
        /// Updating the target makes ItemsSource read its source again, so the list shows the bound
        /// value as it is when the dropdown opens.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            (sender as ComboBox).GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }
    }
}
