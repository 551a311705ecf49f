/*
 * Check-mark control whose code-behind only loads its XAML and exposes four bindable dependency
 * properties: a checked flag, a text, and one brush for each state. It holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Logique d'interaction pour SHCheckMark.xaml
    /// </summary>
    public partial class SHCheckMark : UserControl
    {
        public SHCheckMark()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false, so a mark is unchecked until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
          "IsChecked", typeof(bool), typeof(SHCheckMark), new PropertyMetadata(false));

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// Defaults to the literal "Dummy mark" when nothing sets or binds Text.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
          "Text", typeof(string), typeof(SHCheckMark), new PropertyMetadata("Dummy mark"));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// The default brush is created once in the metadata and shared by every instance that
        /// leaves the property unset. CheckedColor below works the same way, with a green-yellow
        /// default.
        /// </summary>
        public static readonly DependencyProperty UncheckedColorProperty = DependencyProperty.Register(
          "UncheckedColor", typeof(Brush), typeof(SHCheckMark), new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        public Brush UncheckedColor
        {
            get { return (Brush)GetValue(UncheckedColorProperty); }
            set { SetValue(UncheckedColorProperty, value); }
        }

        public static readonly DependencyProperty CheckedColorProperty = DependencyProperty.Register(
          "CheckedColor", typeof(Brush), typeof(SHCheckMark), new PropertyMetadata(new SolidColorBrush(Colors.GreenYellow)));

        public Brush CheckedColor
        {
            get { return (Brush)GetValue(CheckedColorProperty); }
            set { SetValue(CheckedColorProperty, value); }
        }
    }
}
