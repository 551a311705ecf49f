using System.Collections.ObjectModel;
using System.Windows.Controls;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.UDPRelay
{
    /// <summary>
    /// The plugin's screen: the listening port and the targets, kept in UDPRelaySettings.json; it runs
    /// the relay with them from its creation until End.
    /// </summary>
    public partial class UDPRelaySettings : UserControl
    {
        public class SavedSettings
        {
            public int ListeningPort { get; set; } = 20777;

            public ObservableCollection<UDPRelayTarget> Targets { get; set; } = new ObservableCollection<UDPRelayTarget>();
        }

        private readonly string file = PluginManager.Instance.GetCommonStoragePath("UDPRelaySettings.json");

        private readonly SavedSettings settings;

        private UDPRelay relay;

        public UDPRelaySettings()
        {
            InitializeComponent();
            settings = file.FromJsonFileOrDefault<SavedSettings>() ?? new SavedSettings();
            listeningPort.Text = settings.ListeningPort.ToString();
            targets.ItemsSource = settings.Targets;
            // The relay starts with the saved settings as soon as the screen is created.
            relay = new UDPRelay(settings.ListeningPort, settings.Targets);
        }

        private void Apply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Text that isn't a number keeps the previous port, but the relay is still restarted
            // and the settings saved.
            if (int.TryParse(listeningPort.Text, out var port))
                settings.ListeningPort = port;
            // The old relay is disposed before its replacement is created, so the two never exist
            // at once.
            relay.Dispose();
            relay = new UDPRelay(settings.ListeningPort, settings.Targets);
            settings.ToJsonFile(file);
        }

        public void End()
        {
            relay.Dispose();
            settings.ToJsonFile(file);
        }
    }
}
