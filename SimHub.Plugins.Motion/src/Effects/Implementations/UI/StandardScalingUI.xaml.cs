/*
 * Code-behind for a WPF control that shows scaling settings for a motion effect, holding
 * everything in dependency properties and adding no logic. It carries up to two IScalingRange
 * objects, a primary and a secondary, each paired with its own prefix string, plus two flags that
 * mark the input or output side read-only and the IMotionEffect they belong to. All values come
 * from outside, through bindings or callers, and nothing here checks that they are set or
 * consistent; an unset secondary range simply reads as null.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System.Windows;

using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    public partial class StandardScalingUI : UserControl
    {


        /// <summary>
        /// Both read-only flags default to false, so the input and output sides stay editable
        /// unless a caller sets them.
        /// </summary>
        public static readonly DependencyProperty ReadonlyInputProperty = DependencyProperty.Register(
            nameof(ReadonlyInput), typeof(bool), typeof(StandardScalingUI), new PropertyMetadata(false));

        public static readonly DependencyProperty ReadonlyOutputProperty = DependencyProperty.Register(
            nameof(ReadonlyOutput), typeof(bool), typeof(StandardScalingUI), new PropertyMetadata(false));

        /// <summary>
        /// The ranges, prefixes and effect have no default metadata, so each reads null until
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ScalingRangeProperty = DependencyProperty.Register(
            nameof(ScalingRange), typeof(IScalingRange), typeof(StandardScalingUI));

        public static readonly DependencyProperty SecondaryScalingRangeProperty =
            DependencyProperty.Register(nameof(SecondaryScalingRange), typeof(IScalingRange), typeof(StandardScalingUI));

        public static readonly DependencyProperty ScalingRangePrefixProperty = DependencyProperty.Register(
            nameof(ScalingRangePrefix), typeof(string), typeof(StandardScalingUI));

        public static readonly DependencyProperty SecondaryScalingRangePrefixProperty =
            DependencyProperty.Register(nameof(SecondaryScalingRangePrefix), typeof(string), typeof(StandardScalingUI));

        public static readonly DependencyProperty MotionEffectProperty = DependencyProperty.Register(
            nameof(MotionEffect), typeof(IMotionEffect), typeof(StandardScalingUI));

        
        public StandardScalingUI()
        {

            InitializeComponent();
        }

        public bool ReadonlyInput
        {
            // The unboxing cast cannot meet null here: the property is typed bool with a false
            // default, and WPF rejects values of any other type.
            get => (bool)GetValue(ReadonlyInputProperty);
            set => SetValue(ReadonlyInputProperty, value);
        }
        public bool ReadonlyOutput
        {
            get => (bool)GetValue(ReadonlyOutputProperty);
            set => SetValue(ReadonlyOutputProperty, value);
        }

        public IScalingRange ScalingRange
        {
            get => (IScalingRange)GetValue(ScalingRangeProperty);
            set => SetValue(ScalingRangeProperty, value);
        }
        public IScalingRange SecondaryScalingRange
        {
            get => (IScalingRange)GetValue(SecondaryScalingRangeProperty);
            set => SetValue(SecondaryScalingRangeProperty, value);
        }

        public string ScalingRangePrefix
        {
            get => (string)GetValue(ScalingRangePrefixProperty);
            set => SetValue(ScalingRangePrefixProperty, value);
        }
        public string SecondaryScalingRangePrefix
        {
            get => (string)GetValue(SecondaryScalingRangePrefixProperty);
            set => SetValue(SecondaryScalingRangePrefixProperty, value);
        }
        
        
        public IMotionEffect MotionEffect
        {
            get => (IMotionEffect)GetValue(MotionEffectProperty);
            set => SetValue(MotionEffectProperty, value);
        }
    }
}
