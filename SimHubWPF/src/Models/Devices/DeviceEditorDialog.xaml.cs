using SimHub.Plugins.Devices;
using SimHub.Plugins.UI;
using System.Windows;

namespace SimHubWPF.Models.Devices
{
    /// <summary>The device editor the home page's devices widget opens: shows the editor control of one device.</summary>
    public partial class DeviceEditorDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty EditorProperty = DependencyProperty.Register(
           nameof(Editor), typeof(FrameworkElement), typeof(DeviceEditorDialog));

        public DeviceEditorDialog()
        {
            InitializeComponent();
            ShowOk = true;
        }

        public override string Title => DeviceInstance?.MainDisplayName;

        public FrameworkElement Editor
        {
            get => (FrameworkElement)GetValue(EditorProperty);
            set => SetValue(EditorProperty, value);
        }

        public DevicesPluginSettings Settings { get; set; }

        public DeviceInstance DeviceInstance { get; set; }
    }
}
