/*
 * Acts as a lookless control that carries one LedsContainerBase for its theme template to edit.
 * The static constructor registers that property with default metadata, so it starts null with no
 * change callback, and redirects the default style key to this type.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.IconPacks;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using WelraLix;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    public class LedsContainerBaseEditor : Control
    {
        public static readonly DependencyProperty LedsContainerBaseProperty;

        static LedsContainerBaseEditor()
        {
            LedsContainerBaseProperty = DependencyProperty.Register("LedsContainerBase",
                typeof(LedsContainerBase), typeof(LedsContainerBaseEditor), new PropertyMetadata());
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LedsContainerBaseEditor),
                new FrameworkPropertyMetadata(typeof(LedsContainerBaseEditor)));
        }


        public LedsContainerBase LedsContainerBase
        {
            get => (LedsContainerBase)GetValue(LedsContainerBaseProperty);
            set => SetValue(LedsContainerBaseProperty, value);
        }
    }
}
