/*
 * Emulates a 32-LED RGB strip: a DispatcherTimer polls the serial dash controller's LED state on
 * the UI thread and copies each color into the bound collection of LetState items.
 */
using System.Collections.ObjectModel;
using System.Windows;
using SimHub.Plugins.UI.Scaling;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Threading;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    /// <summary>
    ///     Logique d'interaction pour RgbEmulator.xaml
    /// </summary>
    public partial class RgbEmulator : ScaledWindow
    {
        public ObservableCollection<LetState> LedStates { get; set; } = new ObservableCollection<LetState>();
        DispatcherTimer timer;

        public RgbEmulator()
        {
            InitializeComponent();

            DataContext = LedStates;

            timer = new DispatcherTimer();
            // 0.02 seconds is 20 ms, about 50 refreshes per second.
            timer.Interval = System.TimeSpan.FromSeconds(0.02);
            timer.Tick += Timer_Tick;
            timer.IsEnabled = true;
        }

        private void Timer_Tick(object sender, System.EventArgs e)
        {
            // The first tick grows the collection to 32 items, so the index loop below always
            // finds an item to update.
            while (LedStates.Count < 32)
            {
                LedStates.Add(new LetState());
            }
            var leds = SerialDashPlugin.Instance?.DashController?.RGBLedsState;
            // With no plugin instance or controller, leds is null and the LEDs keep their last
            // colors.
            if (leds != null)
            {
                for (int i = 0; i < 32; i++)
                {
                    // Each tick builds a fresh brush for every LED from its color.
                    LedStates[i].Color = new SolidColorBrush((leds[i]).ToSWMColor());
                }
            }
        }
    }
}
