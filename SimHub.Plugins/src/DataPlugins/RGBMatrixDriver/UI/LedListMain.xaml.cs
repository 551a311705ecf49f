/*
 * Code-behind for the matrix LED effect list panel, which passes its button clicks to the profile
 * in the data context and to the Settings dependency property. While the panel is loaded, it
 * listens to the Paste command's CanExecuteChanged event and shows the paste button only when the
 * clipboard holds "SHLeds" data. The unload handler removes that listener. Adding effects opens a
 * picker dialog, and the device combo box rebuilds its list each time it opens.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.UI;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    public partial class LedListMain
    {
        public LedListMain()
        {
            InitializeComponent();
            this.Loaded += EffectsListMain_Loaded;
            this.Unloaded += EffectsListMain_Unloaded;
        }

        private void EffectsListMain_Unloaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.ApplicationCommands.Paste.CanExecuteChanged -= Paste_CanExecuteChanged;
        }

        private void EffectsListMain_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.ApplicationCommands.Paste.CanExecuteChanged += Paste_CanExecuteChanged;
            UpdatePasteButtonVisibility();
        }

        private void UpdatePasteButtonVisibility()
        {
            // Queued on the dispatcher instead of run inline, so the clipboard read and the
            // Visibility change happen on the UI thread after the current event returns.
            Dispatcher.InvokeAsync(() =>
            {
                btnPasteEffect.Visibility = Clipboard.ContainsData("SHLeds") ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void Paste_CanExecuteChanged(object sender, EventArgs e)
        {
            UpdatePasteButtonVisibility();
        }

        /// <summary>
        /// Defaults to null and must be set before the add-effect, device-list or disable-forced
        /// buttons are used, because those handlers dereference it.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(nameof(Settings),
            typeof(MatrixSettings), typeof(LedListMain), new PropertyMetadata(null));
        public MatrixSettings Settings
        {
            get => (MatrixSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        private async void BtnAddEffect_Click(object sender, RoutedEventArgs e)
        {
            var popUp = new EffectPicker(Settings.ContainerFactories);
            // The picker returns a collection, and every entry is added to the profile with the
            // true flag; if no profile is in the data context, nothing is added.
            popUp.OK += (s, f) =>
            {
                foreach (var newContainer in f)
                {
                    this.GetDataContext<RGBMatrixProfile>()?.AddEffect(newContainer, true);
                }
            };
            await popUp.ShowDialogWindowAsync(this, DialogOptions.None);
        }

        private void EnableEffectButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement)?.GetDataContext<MatrixContainerBase>()?.Enable();
        }

        private void btnPasteEffect_Click(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<RGBMatrixProfile>().PasteEffect();
        }

        private void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<RGBMatrixProfile>()?.AddGroup(true);
        }

        private void btnHardwareSettings_Click(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<RGBMatrixProfile>().Settings.EditHardwareSettings?.Invoke(this);
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (sender is not ComboBox cb) return;
            // Copies the delegate's result into a new list on every open, so the list stays
            // current and the insert below leaves the source unchanged.
            var devices = new List<string>(Settings.AvailableDevicesDelegate());
            devices.Insert(0, "");
            cb.ItemsSource = devices;
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // Shares this panel's DataContext, so the dialog edits the same profile object the
            // list shows.
            var matrixLedSettings = new RGBMatrixLedSettings
            {
                DataContext = DataContext
            };
            matrixLedSettings.ShowDialogWindow(this, null, DialogOptions.None);
        }

        private void btnDisableForcedEffects_Click(object sender, RoutedEventArgs e)
        {
            Settings.CurrentProfile.ClearForceActive();
        }
    }
}
