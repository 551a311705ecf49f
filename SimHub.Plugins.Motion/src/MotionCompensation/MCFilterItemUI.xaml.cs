/*
 * Holds one filter item and a motion device as bindable dependency properties, and from a click
 * handler opens a dialog for editing that item's motion compensation controls. The dialog wraps a
 * fixed-size ControlsSettingsMotionCompensation in a scroll viewer and receives only the
 * FilterItem, not the MotionDevice.
 */
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.UI;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    public partial class MCFilterItemUI : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value defaults to null and changes run no callback;
        /// XAML bindings are the intended way to set it.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty = DependencyProperty.Register(
            nameof(MotionDevice),
            typeof(MotionDevice),
            typeof(MCFilterItemUI)
        );

        public static readonly DependencyProperty FilterItemProperty = DependencyProperty.Register(
            nameof(FilterItem),
            typeof(FilterItem),
            typeof(MCFilterItemUI)
        );

        public FilterItem FilterItem
        {
            get { return (FilterItem)GetValue(FilterItemProperty); }
            set { SetValue(FilterItemProperty, value); }
        }

        public MotionDevice MotionDevice
        {
            get { return (MotionDevice)GetValue(MotionDeviceProperty); }
            set { SetValue(MotionDeviceProperty, value); }
        }

        public MCFilterItemUI()
        {
            InitializeComponent();
        }
        /// <summary>
        /// FilterItem must be set before this runs, because the dialog title reads its FriendlyName
        /// while the dialog is being built.
        /// </summary>
        private async void editControls_click(object sender, RoutedEventArgs e)
        {
            // The 1000-wide content inside a 600-high scroll viewer lets long control lists scroll
            // instead of stretching the window.
            var settings = new SHDialogContentBase()
            {
                Content = new ScrollViewer()
                {
                    Content = new ControlsSettingsMotionCompensation()
                    {
                        Width = 1000,
                        FilterItem = FilterItem
                    },
                    Height = 600,
                },
                Title = $"{FilterItem.FriendlyName} motion compensation controls",
                ShowOk = true
            };
            // Passing this control as owner ties the dialog to the current window.
            await settings.ShowDialogWindowAsync(this);
        }
    }
}
