/*
 * Builds the compact-view window. On construction it attaches a maximizer helper and a JSON window
 * placement persister to itself, then ties its background brush to the settings object passed in.
 * The window also carries a CompactViewSettings dependency property, which the constructor leaves
 * at its null default.
 */
using SimHub.Plugins.UI;

using System.Windows;
using System.Windows.Data;

namespace SimHub.Plugins.Motion.UI.CompactView
{
    public class MotionProfileCompactViewWindow : SHMetroWindow
    {
        /// <summary>
        /// Held in a field so the helper stays referenced for as long as the window does.
        /// </summary>
        private TaltaZa.WPF.MaximizerFix.FakeMaximizer fakeMaximizer;

        public MotionProfileCompactViewWindow(CompactViewSettings compactViewSettings)
        {
            fakeMaximizer = new TaltaZa.WPF.MaximizerFix.FakeMaximizer(this);

            var persister = new TaltaZa.WPF.WindowPlacementStore.JsonPlacementPersister();
            persister.Attach(this);

            // Background follows WindowBackGround on the constructor argument, not on the
            // CompactViewSettings property, so later changes to that property do not move the
            // binding.
            SetBinding(BackgroundProperty, new Binding(nameof(compactViewSettings.WindowBackGround)) { Source = compactViewSettings });


        }


        public CompactViewSettings CompactViewSettings
        {
            get { return (CompactViewSettings)GetValue(CompactViewSettingsProperty); }
            set { SetValue(CompactViewSettingsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CompactViewSettings.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CompactViewSettingsProperty =
            DependencyProperty.Register("CompactViewSettings", typeof(CompactViewSettings), typeof(MotionProfileCompactViewWindow), new PropertyMetadata(default(CompactViewSettings)));
    }
}
