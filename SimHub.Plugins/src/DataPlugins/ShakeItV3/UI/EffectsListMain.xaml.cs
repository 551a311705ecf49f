/*
 * Forwards the effects-list toolbar buttons to the ShakeItProfile or EffectsContainerBase that
 * GetDataContext returns, and passes the Settings dependency property to the effect picker. The
 * paste button is shown only while the clipboard holds "SHEffect" data. That check runs on Loaded
 * and on each Paste CanExecuteChanged, and the subscription is kept only between Loaded and
 * Unloaded.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI
{
    using System.Windows;
    using System.Windows.Controls;

    using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
    using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
    using SimHub.Plugins.Styles;
    using SimHub.Plugins.UI;

    /// <summary>
    ///     Logique d'interaction pour EffectsListMain.xaml
    /// </summary>
    public partial class EffectsListMain : UserControl
    {
        /// <summary>
        /// Null by default with no change callback; BtnAddEffect_Click hands whatever value it
        /// holds to the EffectPicker.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
                       DependencyProperty.Register(
                           nameof(Settings),
                           typeof(ShakeItSettings),
                           typeof(EffectsListMain),
                           new PropertyMetadata(null, null));

        public EffectsListMain()
        {
            this.InitializeComponent();

            this.Loaded += this.EffectsListMain_Loaded;
            this.Unloaded += this.EffectsListMain_Unloaded;
        }

        private void EffectsListMain_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the attach in EffectsListMain_Loaded, so an unloaded control stops
            // checking the clipboard and a reload attaches again.
            System.Windows.Input.ApplicationCommands.Paste.CanExecuteChanged -= this.Paste_CanExecuteChanged;
        }

        private void EffectsListMain_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.ApplicationCommands.Paste.CanExecuteChanged += this.Paste_CanExecuteChanged;
            this.UpdatePasteButtonVisibility();
        }

        private void UpdatePasteButtonVisibility()
        {
            // Queued on the control's dispatcher, so the clipboard check runs later on that
            // dispatcher rather than inside the event that asked for it.
            this.Dispatcher.InvokeAsync(() => {
                this.btnPasteEffect.Visibility = Clipboard.ContainsData("SHEffect") 
                    ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void Paste_CanExecuteChanged(object sender, System.EventArgs e)
        {
            this.UpdatePasteButtonVisibility();
        }

        public ShakeItSettings Settings
        {
            get => (ShakeItSettings)this.GetValue(SettingsProperty);
            set => this.SetValue(SettingsProperty, value);
        }

        /// <summary>
        /// Each factory the picker reports through OK becomes one effect on the current profile; if
        /// no profile is found, the null-conditional skips the add.
        /// </summary>
        private async void BtnAddEffect_Click(object sender, RoutedEventArgs e)
        {
            EffectPicker f = new EffectPicker(this.Settings);
            f.OK += (s, factories) =>
            {
                foreach (EffectFactory factory in factories)
                {
                    this.GetDataContext<ShakeItProfile>()?.AddEffect(factory, true);
                }
            };

            await f.ShowDialogWindowAsync(this, DialogOptions.None);
        }

        private void EnableEffectButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the clicked element's DataContext, not this control's, so each row's button
            // enables its own container.
            FrameworkElementExtensions.GetDataContext<EffectsContainerBase>(sender as FrameworkElement)?.Enable();
        }

        private void BtnDashboard_Click(object sender, RoutedEventArgs e)
        {
            new EffectsDashboard()
                {
                    DataContext = this.GetDataContext<ShakeItProfile>().Settings
                }.Show(); 
        }

        private void BtnResetCalibration_Click(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<ShakeItProfile>().Settings.ResetCalibration();
        }

        private void btnPasteEffect_Click(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<ShakeItProfile>().PasteEffect();
        }

        private void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<ShakeItProfile>()?.AddGroup(true);
        }

        private void btnCalibrationMenuclick(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            var contextMenu = element.ContextMenu;
            contextMenu.PlacementTarget = element;
            // Toggling lets a second click close a menu that is already open; Handled stops the
            // click from routing to parent elements.
            contextMenu.IsOpen = !contextMenu.IsOpen;
            e.Handled = true;
        }
    }
}
