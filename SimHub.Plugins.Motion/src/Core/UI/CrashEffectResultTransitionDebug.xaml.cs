/*
 * Code-behind for a debug window that exposes three dependency properties of type
 * CrashEffectResultTransition for its XAML to bind to, and attaches a JSON placement persister to
 * itself when it is built.
 */
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;
using TaltaZa.WPF.WindowPlacementStore;

namespace SimHub.Plugins.Motion.Core.UI
{
    /// <summary>
    /// Interaction logic for CrashEffectResultTransitionDebug.xaml
    /// </summary>
    public partial class CrashEffectResultTransitionDebug : SHMetroWindow
    {
        /// <summary>
        /// Registered without property metadata, so there is no default value or change callback.
        /// The wrapper below only forwards to GetValue and SetValue, and bindings call SetValue
        /// directly, so any logic added to the wrapper would be skipped.
        /// </summary>
        public static readonly DependencyProperty StateSwitchTransitionProperty = DependencyProperty.Register(
            "StateSwitchTransition", typeof(CrashEffectResultTransition), typeof(CrashEffectResultTransitionDebug));
        

        public CrashEffectResultTransition StateSwitchTransition
        {
            get { return (CrashEffectResultTransition)GetValue(StateSwitchTransitionProperty); }
            set { SetValue(StateSwitchTransitionProperty, value); }
        }

        /// <summary>
        /// Same pattern as above; the registered name must match the wrapper's property name for
        /// XAML to find it.
        /// </summary>
        public static readonly DependencyProperty CrashTransitionProperty = DependencyProperty.Register(
            "CrashTransition", typeof(CrashEffectResultTransition), typeof(CrashEffectResultTransitionDebug));

        public CrashEffectResultTransition CrashTransition
        {
            get { return (CrashEffectResultTransition)GetValue(CrashTransitionProperty); }
            set { SetValue(CrashTransitionProperty, value); }
        }

        public static readonly DependencyProperty EffectsSettingsTransitionProperty = DependencyProperty.Register(
            "EffectsSettingsTransition", typeof(CrashEffectResultTransition), typeof(CrashEffectResultTransitionDebug));

        public CrashEffectResultTransition EffectsSettingsTransition
        {
            get { return (CrashEffectResultTransition)GetValue(EffectsSettingsTransitionProperty); }
            set { SetValue(EffectsSettingsTransitionProperty, value); }
        }

       

        public CrashEffectResultTransitionDebug()
        {
            InitializeComponent();
            // Attached after InitializeComponent, once the window's content has been built from
            // XAML.
            var placementPersister = new JsonPlacementPersister();
            placementPersister.Attach(this);
        }
    }
}
