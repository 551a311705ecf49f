/*
 * A user control that exposes a bindable collection of string key/value pairs, which its markup
 * presents as the OpenXR keyboard shortcuts.
 */
namespace SimHub.Plugins.Motion.MotionCompensation.OpenXR
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;

    public partial class OpenXRKeyboardShortcutsView : UserControl
    {
        /// <summary>
        /// There is no default collection, so the value stays null until the owner binds or assigns
        /// one.
        /// </summary>
        public static readonly DependencyProperty OpenXRShortcutsProperty = DependencyProperty.Register(
            nameof(OpenXRShortcuts),
            typeof(ObservableCollection<KeyValuePair<string, string>>),
            typeof(OpenXRKeyboardShortcutsView),
            new PropertyMetadata());

        /// <summary>
        /// Because the type is ObservableCollection, adding or removing pairs later updates bound
        /// lists.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> OpenXRShortcuts
        {
            get => (ObservableCollection<KeyValuePair<string, string>>)GetValue(OpenXRShortcutsProperty);
            set => SetValue(OpenXRShortcutsProperty, value);
        }
        public OpenXRKeyboardShortcutsView()
        {
            InitializeComponent();
        }
    }
}
