/*
 * Exposes, for one motion effect, the names of six plugin actions as string dependency properties:
 * toggle state, toggle isolation, gain up and down, and smoothing up and down. Whenever
 * MotionEffect changes, the static callback forwards to an instance method that rebuilds all six
 * names from the effect's runtime type name. Each name follows the pattern
 * MotionPlugin.<TypeName>.<Action>.
 */
namespace SimHub.Plugins.Motion.UI
{
    using Contracts;
    using System.Windows;
    using System.Windows.Controls;

    public partial class EffectControls : UserControl
    {
        public static readonly DependencyProperty DecrementGainProperty =
            DependencyProperty.Register(nameof(DecrementGain), typeof(string), typeof(EffectControls), new PropertyMetadata(null));

        public static readonly DependencyProperty DecrementSmoothingProperty =
            DependencyProperty.Register(nameof(DecrementSmoothing), typeof(string), typeof(EffectControls), new PropertyMetadata(null));

        public static readonly DependencyProperty IncrementGainProperty =
            DependencyProperty.Register(nameof(IncrementGain), typeof(string), typeof(EffectControls), new PropertyMetadata(null));

        public static readonly DependencyProperty IncrementSmoothingProperty =
            DependencyProperty.Register(nameof(IncrementSmoothing), typeof(string), typeof(EffectControls), new PropertyMetadata(null));

        /// <summary>
        /// The change callback registered here keeps the six action-name properties in step with
        /// the assigned effect.
        /// </summary>
        public static readonly DependencyProperty MotionEffectProperty =
            DependencyProperty.Register(nameof(MotionEffect), typeof(IMotionEffect), typeof(EffectControls), new PropertyMetadata(null, effectChanged));

        public static readonly DependencyProperty ToggleActionNameProperty =
            DependencyProperty.Register(nameof(ToggleActionName), typeof(string), typeof(EffectControls), new PropertyMetadata(null));

        public static readonly DependencyProperty ToggleIsolatedProperty =
            DependencyProperty.Register(nameof(ToggleIsolated), typeof(string), typeof(EffectControls), new PropertyMetadata(null));


        public EffectControls()
        {
            InitializeComponent();
        }

        //-------------< Properties >--------------//

        public string DecrementGain
        {
            get { return (string)GetValue(DecrementGainProperty); }
            set { SetValue(DecrementGainProperty, value); }
        }

        public string DecrementSmoothing
        {
            get { return (string)GetValue(DecrementSmoothingProperty); }
            set { SetValue(DecrementSmoothingProperty, value); }
        }

        public string IncrementGain
        {
            get { return (string)GetValue(IncrementGainProperty); }
            set { SetValue(IncrementGainProperty, value); }
        }

        public string IncrementSmoothing
        {
            get { return (string)GetValue(IncrementSmoothingProperty); }
            set { SetValue(IncrementSmoothingProperty, value); }
        }

        public IMotionEffect MotionEffect
        {
            get { return (IMotionEffect)GetValue(MotionEffectProperty); }
            set { SetValue(MotionEffectProperty, value); }
        }

        public string ToggleActionName
        {
            get { return (string)GetValue(ToggleActionNameProperty); }
            set { SetValue(ToggleActionNameProperty, value); }
        }

        public string ToggleIsolated
        {
            get { return (string)GetValue(ToggleIsolatedProperty); }
            set { SetValue(ToggleIsolatedProperty, value); }
        }

        //---------------< Callbacks >--------------//
        private static void effectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EffectControls).EffectChanged();
        }

        /// <summary>
        /// This is called from the static property-changed callback, which casts the changed object
        /// to EffectControls before calling it.
        /// </summary>
        private void EffectChanged()
        {
            // When the effect is set to null, the names built for the previous effect stay in
            // place, because nothing resets them.
            if (MotionEffect != null)
            {
                // The name comes from the runtime type, not the interface, so two effects of the
                // same class get identical action names. For example, an effect of a class named
                // Heave yields MotionPlugin.Heave.ToggleState here.
                ToggleActionName = "MotionPlugin." + MotionEffect.GetType().Name + ".ToggleState";
                ToggleIsolated = "MotionPlugin." + MotionEffect.GetType().Name + ".ToggleIsolated";
                // Gain and smoothing names come in increment/decrement pairs that share one
                // prefix, for example MotionPlugin.Heave.IncrementGain and
                // MotionPlugin.Heave.DecrementGain.
                IncrementGain = "MotionPlugin." + MotionEffect.GetType().Name + ".IncrementGain";
                DecrementGain = "MotionPlugin." + MotionEffect.GetType().Name + ".DecrementGain";
                IncrementSmoothing = "MotionPlugin." + MotionEffect.GetType().Name + ".IncrementSmoothing";
                DecrementSmoothing = "MotionPlugin." + MotionEffect.GetType().Name + ".DecrementSmoothing";
            }
        }
    }
}
