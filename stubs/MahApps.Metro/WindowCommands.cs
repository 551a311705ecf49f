// Stand-in for MahApps.Metro's WindowCommands and WindowCommandsItem (outside library, not served): the
// items shown beside a MetroWindow's caption buttons, with the separator switches the parts set.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class WindowCommands : ItemsControl
    {
        /// <summary>
        /// Neither switch reaches the items in this stub. In MahApps they set each
        /// WindowCommandsItem's IsSeparatorVisible.
        /// </summary>
        public static readonly DependencyProperty ShowSeparatorsProperty = DependencyProperty.Register(nameof(ShowSeparators), typeof(bool), typeof(WindowCommands), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowLastSeparatorProperty = DependencyProperty.Register(nameof(ShowLastSeparator), typeof(bool), typeof(WindowCommands), new PropertyMetadata(true));

        public bool ShowSeparators
        {
            get => (bool)GetValue(ShowSeparatorsProperty);
            set => SetValue(ShowSeparatorsProperty, value);
        }

        public bool ShowLastSeparator
        {
            get => (bool)GetValue(ShowLastSeparatorProperty);
            set => SetValue(ShowLastSeparatorProperty, value);
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is WindowCommandsItem;

        protected override DependencyObject GetContainerForItemOverride() => new WindowCommandsItem();
    }

    public class WindowCommandsItem : ContentControl
    {
        public static readonly DependencyProperty IsSeparatorVisibleProperty = DependencyProperty.Register(nameof(IsSeparatorVisible), typeof(bool), typeof(WindowCommandsItem), new PropertyMetadata(true));

        public bool IsSeparatorVisible
        {
            get => (bool)GetValue(IsSeparatorVisibleProperty);
            set => SetValue(IsSeparatorVisibleProperty, value);
        }
    }
}
