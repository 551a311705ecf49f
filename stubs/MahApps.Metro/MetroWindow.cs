// Stand-in for MahApps.Metro's MetroWindow (outside library, not served): a plain WPF window with the
// title-bar switches and the right-hand window commands that the parts set.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "mah")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty ShowMinButtonProperty = DependencyProperty.Register(nameof(ShowMinButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowMaxRestoreButtonProperty = DependencyProperty.Register(nameof(ShowMaxRestoreButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty SaveWindowPositionProperty = DependencyProperty.Register(nameof(SaveWindowPosition), typeof(bool), typeof(MetroWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleTemplateProperty = DependencyProperty.Register(nameof(TitleTemplate), typeof(DataTemplate), typeof(MetroWindow), new PropertyMetadata(null));

        public MetroWindow()
        {
            RightWindowCommands = new WindowCommands();
        }

        /// <summary>Whether the caption offers these buttons; a plain window draws its own caption, so these
        /// are read by a style's template only.</summary>
        public bool ShowMinButton
        {
            get => (bool)GetValue(ShowMinButtonProperty);
            set => SetValue(ShowMinButtonProperty, value);
        }

        public bool ShowMaxRestoreButton
        {
            get => (bool)GetValue(ShowMaxRestoreButtonProperty);
            set => SetValue(ShowMaxRestoreButtonProperty, value);
        }

        /// <summary>Whether these caption buttons react; read by a style's template only.</summary>
        public bool IsCloseButtonEnabled { get; set; } = true;

        public bool ShowCloseButton { get; set; } = true;

        public bool IsMaxRestoreButtonEnabled { get; set; } = true;

        /// <summary>Read by the window's users; this window does not store its placement itself.</summary>
        public bool SaveWindowPosition
        {
            get => (bool)GetValue(SaveWindowPositionProperty);
            set => SetValue(SaveWindowPositionProperty, value);
        }

        public WindowCommands RightWindowCommands
        {
            get => (WindowCommands)GetValue(RightWindowCommandsProperty);
            set => SetValue(RightWindowCommandsProperty, value);
        }

        /// <summary>Template of the caption's content; read by a style's template only, like the switches above.</summary>
        public DataTemplate TitleTemplate
        {
            get => (DataTemplate)GetValue(TitleTemplateProperty);
            set => SetValue(TitleTemplateProperty, value);
        }
    }
}
