using GameReaderCommon;
using System;
using System.Linq;
using System.Net;

namespace SimHub.Plugins
{
    /// <summary>
    /// One way of reading a supported game (shared memory, UDP, spectator...). The Current* values
    /// are the user's settings for this reader, falling back to the defaults.
    /// </summary>
    public class SupportedGameManagerGameReader
    {
        public string SubCode { get; set; }

        public string ReaderName { get; set; }

        /// <summary>
        /// Gives the reader type on demand, so the type is only resolved when needed.
        /// </summary>
        public Func<Type> TypeFactory { get; set; }

        public Type Type => TypeFactory?.Invoke();

        public string HelpPath { get; set; }

        public int DefaultUdpPort { get; set; }

        public int DefaultUdpForwardPort { get; set; }

        public bool CheckUDPConflicts { get; set; } = true;

        public string Comments { get; set; }

        public string ConfigurationInformation { get; set; }

        /// <summary>
        /// Sets the sub code on the game manager even when it equals the game code.
        /// </summary>
        public bool ForceSubcode { get; set; }

        /// <summary>
        /// Never sets the sub code on the game manager.
        /// </summary>
        public bool IgnoreSubCode { get; set; }

        public bool HasTargetIP { get; set; }

        public IPAddress DefaultTargetIP { get; set; }

        public string TargetIPDescriptionComment { get; set; }

        public string CustomField { get; set; }

        internal SupportedGameManager Owner { get; set; }

        private SupportedGameReaderSettings gameSettings;

        /// <summary>
        /// The user's settings for this reader, kept in the owning game's settings under SubCode.
        /// </summary>
        public SupportedGameReaderSettings GameSettings
        {
            get
            {
                if (gameSettings == null)
                {
                    gameSettings = Owner?.GameSettings.GetReaderSettings(SubCode) ?? new SupportedGameReaderSettings();
                }
                return gameSettings;
            }
        }

        public int CurrentUdpPort
        {
            get => GameSettings.UdpPort ?? DefaultUdpPort;
            set => GameSettings.UdpPort = value;
        }

        public int CurrentUdpForwardPort
        {
            get => GameSettings.UdpForwardPort ?? DefaultUdpForwardPort;
            set => GameSettings.UdpForwardPort = value;
        }

        public IPAddress CurrentUdpForwardIpAddress
        {
            get => GameSettings.UdpForwardIpAddress ?? IPAddress.Loopback;
            set => GameSettings.UdpForwardIpAddress = value;
        }

        public IPAddress CurrentTargetIP
        {
            get => GameSettings.TargetIP ?? DefaultTargetIP;
            set => GameSettings.TargetIP = value;
        }

        /// <summary>
        /// Builds the install manager declared on the reader type, set up with this reader's UDP
        /// port and the game's detected install path; null when the type declares none.
        /// </summary>
        public IGameInstallManager GetInstallManager()
        {
            var attribute = Type?.GetCustomAttributes(true).OfType<IGameInstallManagerAttribute>().FirstOrDefault();
            if (attribute == null)
            {
                return null;
            }
            var installManager = attribute.CreateInstance();
            installManager.SetUDPPort(CurrentUdpPort);
            installManager.SetSteamInstallPath(Owner?.DetectedInstallPath);
            return installManager;
        }
    }
}
