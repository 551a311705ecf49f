/*
 * WPF user control for editing a ButtonsSection; the section is a dependency property so XAML can
 * bind it, and the constructor loads the control's markup through InitializeComponent.
 */
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public partial class ButtonsEditorDialog : UserControl
    {
        public static readonly DependencyProperty ButtonsSectionProperty =
            DependencyProperty.Register("ButtonsSection", typeof(ButtonsSection), typeof(ButtonsEditorDialog));

        public ButtonsEditorDialog()
        {
            InitializeComponent();
        }

        public ButtonsSection ButtonsSection
        {
            get => (ButtonsSection)GetValue(ButtonsSectionProperty);
            set => SetValue(ButtonsSectionProperty, value);
        }
    }
}
