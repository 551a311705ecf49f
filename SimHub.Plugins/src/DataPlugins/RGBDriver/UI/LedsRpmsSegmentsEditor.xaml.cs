/*
 * Code-behind whose button opens the RPM segments dialog for the container this control is bound
 * to.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBDriver.ViewModel;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;

using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsRpmsSegmentsEditor.xaml
    /// </summary>
    public partial class LedsRpmsSegmentsEditor : UserControl
    {

        public LedsRpmsSegmentsEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext is handed to the dialog as its RPMSegmentsContainer, so it must be that
        /// type or the cast throws. The dialog opens resizable in width.
        /// </summary>
        private async void EditSegments_Click(object sender, RoutedEventArgs e)
        {
            await new LedsRpmsSegmentsEditorDialog() { RPMSegmentsContainer = (RPMSegmentsContainer)DataContext }.ShowDialogWindowAsync(this, DialogOptions.ResizableWidth, 1000);
        }
    }
}
