/*
 * Code-behind for the gamma filter editor control. Turning the sign-flip checkbox on is
 * intercepted: the toggle is cancelled, a Yes/No warning is shown, and the box is checked only
 * after the user confirms. Turning it off goes ahead with no prompt.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.PostProcessing;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins.Motion.Effects.PostProcessing.UI
{
    /// <summary>
    /// Logique d'interaction pour GammaFilter.xaml
    /// </summary>
    public partial class GammaFilter : UserControl
    {
        public GammaFilter()
        {
            InitializeComponent();
        }

        private void SHToggleCheckbox_Toggling(object sender, CheckboxTogglingEventArgs e)
        {
            return;
        }

        private async void Reverse_Toggling(object sender, CheckboxTogglingEventArgs e)
        {
            SHToggleCheckbox cb = sender as SHToggleCheckbox;

            if (e.NewValue)
            {
                // Prevent it from being toggled on now
                e.Cancel = true;

                // The prompt is awaited inside the dispatcher callback, so the handler returns
                // with the toggle already cancelled. The checkbox is set later, and only from the
                // dialog result.
                this.Dispatcher.Invoke(async () =>
                {
                    var messageBoxResult = await SHMessageBox.Show("Sign flipping will reverse the output of the whole effect, independently of any meaningful directions being set.\r\n\r\nOnly use this as a last resort.\r\n\r\nDo you want to continue enabling it ?",
                                          "Enable sign flip",
                                          MessageBoxButton.YesNo,
                                          MessageBoxImage.Exclamation);

                    if (messageBoxResult == System.Windows.Forms.DialogResult.Yes)
                    {
                         cb.IsChecked = true;
                    }
                });

            }
        }
    }
}
