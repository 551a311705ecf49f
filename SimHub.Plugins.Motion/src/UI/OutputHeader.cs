/*
 * Defines a lookless header control that adds styling and visibility switches on top of
 * OutputHeaderBase. Each switch is a dependency property so a control template or binding can read
 * it and react to changes. By default the platform selector and the manual control, hop-in and
 * settings buttons are enabled, compact mode is off, and corners are square. The static
 * constructor makes WPF resolve the default style by the OutputHeader type rather than the base
 * class's style.
 */
using MahApps.Metro.IconPacks;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    public class OutputHeader : OutputHeaderBase
    {
        /// <summary>
        /// Defaults to true, so the platform selector stays enabled unless a consumer turns it off.
        /// </summary>
        public static readonly DependencyProperty EnablePLatformSelectorProperty =
            DependencyProperty.Register(
                nameof(EnablePLatformSelector),
                typeof(bool),
                typeof(OutputHeader),
                new PropertyMetadata(true));

        public bool EnablePLatformSelector
        {
            get => (bool)GetValue(EnablePLatformSelectorProperty);
            set => SetValue(EnablePLatformSelectorProperty, value);
        }

        /// <summary>
        /// Defaults to false, so the header starts in its regular layout.
        /// </summary>
        public static readonly DependencyProperty CompactProperty =
            DependencyProperty.Register(
                nameof(Compact),
                typeof(bool),
                typeof(OutputHeader),
                new PropertyMetadata(false));

        public bool Compact
        {
            get => (bool)GetValue(CompactProperty);
            set => SetValue(CompactProperty, value);
        }

        public static readonly DependencyProperty ShowManualControlButtonProperty =
            DependencyProperty.Register(
                nameof(ShowManualControlButton),
                typeof(bool),
                typeof(OutputHeader),
                new PropertyMetadata(true));

        public bool ShowManualControlButton
        {
            get => (bool)GetValue(ShowManualControlButtonProperty);
            set => SetValue(ShowManualControlButtonProperty, value);
        }

        public static readonly DependencyProperty ShowHopInButtonProperty =
            DependencyProperty.Register(
                nameof(ShowHopInButton),
                typeof(bool),
                typeof(OutputHeader),
                new PropertyMetadata(true));

        public bool ShowHopInButton
        {
            get => (bool)GetValue(ShowHopInButtonProperty);
            set => SetValue(ShowHopInButtonProperty, value);
        }

        public static readonly DependencyProperty ShowSettingsButtonProperty =
            DependencyProperty.Register(
                nameof(ShowSettingsButton),
                typeof(bool),
                typeof(OutputHeader),
                new PropertyMetadata(true));

        public bool ShowSettingsButton
        {
            get => (bool)GetValue(ShowSettingsButtonProperty);
            set => SetValue(ShowSettingsButtonProperty, value);
        }

        /// <summary>
        /// Defaults to a uniform radius of 0, giving square corners until a value is set.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                nameof(CornerRadius),
                typeof(CornerRadius),
                typeof(OutputHeader),
                new PropertyMetadata( new CornerRadius(0)));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Overriding DefaultStyleKey is what lets a style keyed to OutputHeader be applied
        /// automatically; without it the control would use the style found for its base type.
        /// </summary>
        static OutputHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(OutputHeader),
                new FrameworkPropertyMetadata(typeof(OutputHeader))); }
    }
}
