/*
 * Dialog content for choosing one device variant from DeviceDescriptors. The DeviceDescriptor
 * property holds the selection; its change callback enables OK only while a descriptor is
 * selected, and Ok refuses to confirm without one. Double-clicking an item selects its descriptor
 * and confirms the dialog straight away.
 */
namespace SimHub.Plugins.Devices.UI;

using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.Components;
using System.Collections.Generic;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

/// <summary>
/// Logique d'interaction pour DeviceVariantPicker.xaml
/// </summary>
public partial class DeviceVariantPicker : SHDialogContentBase
{
    public static readonly DependencyProperty DeviceDescriptorProperty = DependencyProperty.Register("DeviceDescriptor",typeof(DeviceDescriptor),typeof(DeviceVariantPicker),new PropertyMetadata(null, deviceChanged));
    public static readonly DependencyProperty DeviceDescriptorsProperty = DependencyProperty.Register("DeviceDescriptors", typeof(List<DeviceDescriptor>), typeof(DeviceVariantPicker), new PropertyMetadata(null));

    public DeviceDescriptor DeviceDescriptor {
        get { return (DeviceDescriptor)GetValue(DeviceDescriptorProperty); }
        set { SetValue(DeviceDescriptorProperty, value); }
    }

    public List<DeviceDescriptor> DeviceDescriptors {
        get { return (List<DeviceDescriptor>)GetValue(DeviceDescriptorsProperty); }
        set { SetValue(DeviceDescriptorsProperty, value); }
    }

    public override string Title => "Pick a variant";

    /// <summary>
    /// Returns false with no selection, so confirming cannot pass through empty.
    /// </summary>
    public override bool Ok() => DeviceDescriptor != null;

    public DeviceVariantPicker() {
        // OK starts disabled because nothing is selected until the DeviceDescriptor callback
        // fires.
        IsOkEnabled = false;
        InitializeComponent();
        ShowOk = true;
        ShowCancel = true;
    }


    private static void deviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        
        ((d as DeviceVariantPicker)).IsOkEnabled = (d as DeviceVariantPicker).DeviceDescriptor != null;
    }


    private void HandleDoubleClick(object sender, MouseButtonEventArgs e) {
        // The clicked element's data context becomes the selection, which also enables OK through
        // the change callback before the dialog is confirmed as if OK were pressed.
        DeviceDescriptor = (sender as FrameworkElement).GetDataContext<DeviceDescriptor>();
        Dialog.SimulateOk();
    }
}
