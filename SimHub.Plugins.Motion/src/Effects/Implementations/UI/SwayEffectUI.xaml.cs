/*
 * Code-behind for a WPF sway-effect control that holds two views of the effect in dependency
 * properties: an ISimpleRangeEffect and a SettingAdapter over SwayEffectSettings, plus two caption
 * strings. The control runs no logic itself; callers or bindings supply all four values, and each
 * wrapper property reads its value back exactly as stored.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    public partial class SwayEffectUI : UserControl
    {
        /// <summary>
        /// The range effect and the settings adapter have no default metadata and read null until
        /// set.
        /// </summary>
        public static readonly DependencyProperty SimpleRangeEffectProperty = DependencyProperty.Register(
            nameof(SimpleRangeEffect), typeof(ISimpleRangeEffect), typeof(SwayEffectUI));

        public static readonly DependencyProperty SwayEffectSettingsProperty = DependencyProperty.Register(
            nameof(SwayEffectSettings), typeof(SettingAdapter<SwayEffectSettings>), typeof(SwayEffectUI));

        /// <summary>
        /// Both labels default to an empty string instead of null, so bound text shows nothing and
        /// needs no null handling until a caller sets a caption.
        /// </summary>
        public static readonly DependencyProperty OutwardLabelProperty =
            DependencyProperty.Register(nameof(OutwardLabel), typeof(string), typeof(SwayEffectUI), new PropertyMetadata(""));

        public static readonly DependencyProperty InwardLabelProperty =
            DependencyProperty.Register(nameof(InwardLabel), typeof(string), typeof(SwayEffectUI), new PropertyMetadata(""));

        public SwayEffectUI()
        {
            InitializeComponent();
        }

        public ISimpleRangeEffect SimpleRangeEffect
        {
            get => (ISimpleRangeEffect)GetValue(SimpleRangeEffectProperty);
            set => SetValue(SimpleRangeEffectProperty, value);
        }
        public SettingAdapter<SwayEffectSettings> SwayEffectSettings
        {
            get => (SettingAdapter<SwayEffectSettings>)GetValue(SwayEffectSettingsProperty);
            set => SetValue(SwayEffectSettingsProperty, value);
        }

        public string OutwardLabel
        {
            get => (string)GetValue(OutwardLabelProperty);
            set => SetValue(OutwardLabelProperty, value);
        }

        public string InwardLabel
        {
            get => (string)GetValue(InwardLabelProperty);
            set => SetValue(InwardLabelProperty, value);
        }
    }
}
