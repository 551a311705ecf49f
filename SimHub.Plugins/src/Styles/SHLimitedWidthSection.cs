/*
 * Exposes EffectiveWidthLimit, a width cap computed from this section's IsRestrictionEnabled and
 * WidthLimit and from the shared static Configuration. settingsChanged recomputes it when either
 * property changes and when Configuration raises PropertyChanged. Each instance subscribes in its
 * constructor, so a change to the global default reaches every live section.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class SHLimitedWidthSection : ContentControl
    {
        public static readonly DependencyProperty EffectiveWidthLimitProperty;
        public static readonly DependencyProperty IsRestrictionEnabledProperty;
        public static readonly DependencyProperty WidthLimitProperty;

        public double EffectiveWidthLimit
        {
            get { return (double)GetValue(EffectiveWidthLimitProperty); }
            set { SetValue(EffectiveWidthLimitProperty, value); }
        }

        public bool IsRestrictionEnabled
        {
            get { return (bool)GetValue(IsRestrictionEnabledProperty); }
            set { SetValue(IsRestrictionEnabledProperty, value); }
        }

        public double WidthLimit
        {
            get { return (double)GetValue(WidthLimitProperty); }
            set { SetValue(WidthLimitProperty, value); }
        }

        /// <summary>
        /// double.MaxValue stands for no limit and also for a WidthLimit that was never set. With
        /// defaults (restriction on, WidthLimit unset, Configuration enabled), the result is 1400;
        /// turning off IsRestrictionEnabled gives MaxValue.
        /// </summary>
        private void settingsChanged()
        {
            if (!this.IsRestrictionEnabled)
            {
                this.EffectiveWidthLimit = double.MaxValue;
            }
            else if (this.WidthLimit != double.MaxValue)
            {
                this.EffectiveWidthLimit = this.WidthLimit;
            }
            else
            {
                this.EffectiveWidthLimit = SHLimitedWidthSection.Configuration.Enabled ? SHLimitedWidthSection.Configuration.DefaultWidthLimit : double.MaxValue;
            }
        }

        static SHLimitedWidthSection()
        {
            EffectiveWidthLimitProperty = DependencyProperty.Register("EffectiveWidthLimit", typeof(double), typeof(SHLimitedWidthSection), new PropertyMetadata(double.MaxValue));
            IsRestrictionEnabledProperty = DependencyProperty.Register("IsRestrictionEnabled", typeof(bool), typeof(SHLimitedWidthSection), new PropertyMetadata(true, new PropertyChangedCallback((DependencyObject s, DependencyPropertyChangedEventArgs e) => (s as SHLimitedWidthSection).settingsChanged())));
            WidthLimitProperty = DependencyProperty.Register("WidthLimit", typeof(double), typeof(SHLimitedWidthSection), new PropertyMetadata(double.MaxValue, new PropertyChangedCallback((DependencyObject s, DependencyPropertyChangedEventArgs e) => (s as SHLimitedWidthSection).settingsChanged())));
            Configuration = new SHLimitedWidthSectionConfiguration();
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHLimitedWidthSection), new FrameworkPropertyMetadata(typeof(SHLimitedWidthSection)));
        }

        public SHLimitedWidthSection()
        { 
            // The weak subscription stops the static Configuration from keeping sections alive
            // after nothing else references them.
            WeakEventManager<SHLimitedWidthSectionConfiguration, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(SHLimitedWidthSection.Configuration, "PropertyChanged", (s, e) => this.settingsChanged());
            // Property callbacks do not run for default values, so the initial limit is computed
            // here.
            settingsChanged();
        }

        public static SHLimitedWidthSectionConfiguration Configuration { get; }
    }
}
