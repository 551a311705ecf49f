/*
 * Dialog that lets the user pick one descriptor from DeviceDescriptors. OK stays disabled until
 * DeviceDescriptor is set, and a double-click selects the clicked item's descriptor and confirms
 * at once.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Devices.UI
{
    /// <summary>
    /// Logique d'interaction pour DeviceVariantPicker.xaml
    /// </summary>
    public partial class DeviceVariantPicker : SHDialogContentBase
    {
        public static readonly DependencyProperty DeviceDescriptorProperty = DependencyProperty.Register(
 nameof(DeviceDescriptor), typeof(DeviceDescriptor), typeof(DeviceVariantPicker), new PropertyMetadata(null, deviceChanged));
        public static readonly DependencyProperty DeviceDescriptorsProperty = DependencyProperty.Register(
            nameof(DeviceDescriptors), typeof(List<DeviceDescriptor>), typeof(DeviceVariantPicker), new PropertyMetadata(null));

        public DeviceVariantPicker()
        {
            // OK starts disabled because nothing is selected yet; deviceChanged enables it once
            // DeviceDescriptor gets a value.
            IsOkEnabled = false;
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
        }

        /// <summary>
        /// Runs on every change of DeviceDescriptor, so clearing the selection back to null
        /// disables OK again.
        /// </summary>
        private static void deviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DeviceVariantPicker).IsOkEnabled = (d as DeviceVariantPicker).DeviceDescriptor != null;
        }

        public DeviceDescriptor DeviceDescriptor
        {
            get { return (DeviceDescriptor)GetValue(DeviceDescriptorProperty); }
            set { SetValue(DeviceDescriptorProperty, value); }
        }

        public List<DeviceDescriptor> DeviceDescriptors
        {
            get { return (List<DeviceDescriptor>)GetValue(DeviceDescriptorsProperty); }
            set { SetValue(DeviceDescriptorsProperty, value); }
        }

        public override string Title => "Pick a variant";

        /// <summary>
        /// Reports success only when a descriptor is selected.
        /// </summary>
        public override bool Ok()
        {
            return this.DeviceDescriptor != null;
        }

        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The descriptor comes from the clicked element's data context and is assigned before
            // SimulateOk, so the selection is in place when the dialog confirms.
            DeviceDescriptor = (sender as FrameworkElement).GetDataContext<DeviceDescriptor>();
            Dialog.SimulateOk();
        }
    }
}
