/*
 * A WPF control with two dependency properties: an item sequence (ItemSource) and a UseCache flag
 * that defaults to false. Neither property is read by any code shown here, so their use depends on
 * the control's template.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    internal class GroupPresenter : Control
    {

        public static readonly DependencyProperty ItemSourceProperty = DependencyProperty.Register(nameof(ItemSource), typeof(IEnumerable), typeof(GroupPresenter), new PropertyMetadata(null));

        public static readonly DependencyProperty UseCacheProperty = DependencyProperty.Register(nameof(UseCache), typeof(bool), typeof(GroupPresenter), new PropertyMetadata(false));

        public IEnumerable ItemSource
        {
            get => (IEnumerable)GetValue(ItemSourceProperty);
            set => SetValue(ItemSourceProperty, value);
        }

        public bool UseCache
        {
            get => (bool)GetValue(UseCacheProperty);
            set => SetValue(UseCacheProperty, value);
        }

        /// <summary>
        /// Keys the default style to this type, so the control's look comes from a theme style for
        /// GroupPresenter.
        /// </summary>
        static GroupPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GroupPresenter), new FrameworkPropertyMetadata(typeof(GroupPresenter)));
        }

    }
}
