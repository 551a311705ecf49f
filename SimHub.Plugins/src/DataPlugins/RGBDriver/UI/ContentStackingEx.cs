/*
 * Declares a templated WPF control whose only state of its own is the IContainerGroup dependency
 * property, which its theme template can bind to for showing a group's content.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    public class ContentStackingEx : Control
    {
        public static readonly DependencyProperty IContainerGroupProperty;

        public IContainerGroup IContainerGroup
        {
            get { return (IContainerGroup)GetValue(IContainerGroupProperty); }
            set { SetValue(IContainerGroupProperty, value); }
        }

        static ContentStackingEx()
        {
            IContainerGroupProperty = DependencyProperty.Register(nameof(IContainerGroup), typeof(IContainerGroup), typeof(ContentStackingEx));
            // Makes WPF look up the default style keyed by this type, so the control's look comes
            // from its theme template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentStackingEx), new FrameworkPropertyMetadata(typeof(ContentStackingEx)));
        }
    }
}
