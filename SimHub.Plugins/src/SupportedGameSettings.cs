using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace SimHub.Plugins
{
    /// <summary>
    /// The user's settings for one supported game, saved beside the game's other data.
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class SupportedGameSettings
    {
        public string LauncherSetting { get; set; }

        public bool IsShown { get; set; } = true;

        public bool ShowActivationCounter { get; set; }

        public List<DateTime> LastActivations { get; set; } = new List<DateTime>();

        public string CurrentReaderSubCode { get; set; }

        public Dictionary<string, SupportedGameReaderSettings> Readers { get; set; } = new Dictionary<string, SupportedGameReaderSettings>();

        internal SupportedGameReaderSettings GetReaderSettings(string subCode)
        {
            if (!Readers.TryGetValue(subCode ?? "", out var settings))
            {
                settings = new SupportedGameReaderSettings();
                Readers[subCode ?? ""] = settings;
            }
            return settings;
        }
    }

    /// <summary>
    /// The user's settings for one reader of a game; unset values fall back to the reader's
    /// defaults.
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class SupportedGameReaderSettings
    {
        public int? UdpPort { get; set; }

        public int? UdpForwardPort { get; set; }

        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress UdpForwardIpAddress { get; set; }

        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress TargetIP { get; set; }

        public bool AutomaticConfigurationDismissed { get; set; }

        public bool ManualConfigurationDismissed { get; set; }

        public ObservableCollection<AdditionnalRedirect> AddictionnalUDPRedirects { get; set; } = new ObservableCollection<AdditionnalRedirect>();
    }

    /// <summary>
    /// A further address the game's UDP packets are forwarded to.
    /// </summary>
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class AdditionnalRedirect
    {
        public string UDPForwardIpAddress { get; set; } = "127.0.0.1";

        public int UDPForwardPort { get; set; }
    }
}
