/*
 * Backs a WPF user control that edits a ButtonsSection held in a dependency property, so XAML
 * bindings see changes to it; the constructor loads the control's markup before anything else
 * runs.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Logique d'interaction pour ButtonsEditorDialog.xaml
    /// </summary>
    public partial class ButtonsEditorDialog : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Registered without metadata, so the value stays null until a caller or a binding sets
        /// it.
        /// </summary>
        public static readonly DependencyProperty ButtonsSectionProperty =
            DependencyProperty.Register(nameof(ButtonsSection), typeof(ButtonsSection), typeof(ButtonsEditorDialog));

        public ButtonsSection ButtonsSection
        {
            get => (ButtonsSection)GetValue(ButtonsSectionProperty);
            set => SetValue(ButtonsSectionProperty, value);
        }
        #endregion

        public ButtonsEditorDialog()
        {
            InitializeComponent();
        }
    }
}
