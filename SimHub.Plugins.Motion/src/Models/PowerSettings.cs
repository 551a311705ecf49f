using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Simhub.Plugins.Motion.Models
{
    /// <summary>
    /// Manage the settings for the platform which can have some impact with the system
    /// </summary>
    public class PowerSettings : INotifyPropertyChanged
    {
        private int disconnectReconnectDelay;
        private IdleDetection idleDetectionMode;
        private bool isInitialized;

        /// <summary>
        /// Whether to show or not the online button
        /// </summary>
        public bool ShowForceOnlineButton
        {
            get => this.showForceOnlineButton;
            set
            {
                if (this.showForceOnlineButton == value)
                    return;

                this.showForceOnlineButton = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates the time that the platform will stay inactive after a connection before making any movement
        /// </summary>
        public int AfterConnectMotionDelay
        {
            get => this.afterConnectMotionDelay;
            set
            {
                if (this.afterConnectMotionDelay == value)
                    return;

                this.afterConnectMotionDelay = value;
                // The summary text depends on this delay, so its change is raised too and the
                // bound text refreshes.
                this.OnPropertyChanged(nameof(this.SafetyDelaysSummary));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates the time that the platform will stay inactive during a disconnection before trying to reconnect the platform
        /// </summary>
        public int DisconnectReconnectDelay
        {
            get => this.disconnectReconnectDelay;
            set
            {
                if (this.disconnectReconnectDelay == value)
                    return;

                this.disconnectReconnectDelay = value;
                // The summary text depends on this delay as well, so both notifications are
                // raised.
                this.OnPropertyChanged(nameof(this.SafetyDelaysSummary));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates that the system should NOT connect if SimHub do not gave a platform position (!! be sure that you are assigned all platform data in your game !!)
        /// </summary>
        public bool CheckAxisAssignment
        {
            get => this.checkAxisAssignment;
            set
            {
                if (this.checkAxisAssignment == value)
                    return;

                this.checkAxisAssignment = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sets whether to connect from this condition: (pitch Or roll Or Heave) Or (pitch AND roll AND Heave)
        /// </summary>
        public bool CheckAxisAssignmentRelax
        {
            get => this.checkAxisAssignmentRelax;
            set
            {
                if (this.checkAxisAssignmentRelax == value)
                    return;

                this.checkAxisAssignmentRelax = value;
                this.OnPropertyChanged();
            }
        }

        public OutputStartMode StartMode
        {
            get => this.startMode;
            set
            {
                if (this.startMode == value)
                    return;

                this.startMode = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether Idle mode will be triggered after some inactivity
        /// </summary>
        public bool UseIdleTimeout
        {
            get => this.useIdleTimeout;
            set
            {
                if (this.useIdleTimeout == value)
                    return;

                this.useIdleTimeout = value;
                // InactivitySummary reads this flag, so it is re-raised alongside the property
                // itself.
                this.OnPropertyChanged(nameof(this.InactivitySummary));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Seconds of inactivity before the platform enters idle mode
        /// </summary>
        public int IdleTimeoutSeconds
        {
            get => this.idleTimeoutSeconds;
            set
            {
                if (this.idleTimeoutSeconds == value)
                    return;

                this.idleTimeoutSeconds = value;
                // The idle timeout appears in InactivitySummary, so that summary is notified too.
                this.OnPropertyChanged(nameof(this.InactivitySummary));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether outputs should start in idle mode
        /// </summary>
        public bool StartInIdle
        {
            get => this.startInIdle;
            set
            {
                if (this.startInIdle == value)
                    return;

                this.startInIdle = value;
                // The start behaviour is part of InactivitySummary, so that summary is notified
                // too.
                this.OnPropertyChanged(nameof(this.InactivitySummary));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selects which game-state condition lets outputs leave idle
        /// </summary>
        public IdleDetection IdleDetectionMode
        {
            get => this.idleDetectionMode;
            set
            {
                if (this.idleDetectionMode == value)
                    return;

                this.idleDetectionMode = value;
                // The detection mode selects the wording in InactivitySummary, so that summary is
                // notified too.
                this.OnPropertyChanged(nameof(this.InactivitySummary));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates that the static values have been initialized from the settings
        /// </summary>
        public bool IsInitialized
        {
            get => this.isInitialized;
            set
            {
                if (this.isInitialized == value)
                    return;

                this.isInitialized = value;
                this.OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Whether safety delays (after connection, after disconnection) are applied
        /// </summary>
        public bool UseSafetyDelays
        {
            get => this.useSafetyDelays;
            set
            {
                if (this.useSafetyDelays == value)
                    return;

                this.useSafetyDelays = value;
                // Turning delays off changes the whole summary text, so SafetyDelaysSummary is
                // notified.
                this.OnPropertyChanged(nameof(this.SafetyDelaysSummary));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Human readable summary of the configured delays (UI only)
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public string SafetyDelaysSummary
        {
            get
            {
                // When delays are disabled the configured values are ignored in the text, even if
                // they are non-zero.
                if (!this.UseSafetyDelays)
                    return "Safety delays are disabled";

                // Zero or negative values count as no delay; with 5 and 0 only the after-start
                // hold is shown.
                if (this.AfterConnectMotionDelay > 0 && this.DisconnectReconnectDelay > 0)
                    return $"Hold neutral for {this.AfterConnectMotionDelay}s after start, {this.DisconnectReconnectDelay}s cooldown on reconnect.";

                if (this.AfterConnectMotionDelay > 0)
                    return $"Hold neutral for {this.AfterConnectMotionDelay}s after start.";

                if (this.DisconnectReconnectDelay > 0)
                    return $"{this.DisconnectReconnectDelay}s cooldown on reconnect.";

                return "No safety delay.";
            }
        }

        /// <summary>
        /// Human readable summary of the configured inactivity behavior (UI only)
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public string InactivitySummary
        {
            get
            {
                if (!this.UseIdleTimeout)
                    return "Inactivity mode is disabled";

                // No check on the value here, so a timeout of 0 is shown as "Idle after 0s".
                var timeout = $"Idle after {this.IdleTimeoutSeconds}s";
                var startMode = this.StartInIdle ? "starts in idle mode" : "activates platform on launch";

                string mode;
                switch (this.IdleDetectionMode)
                {
                    case IdleDetection.GameConnectOrPausedAndProcess:
                        mode = "resumes on game process or pause";
                        break;
                    case IdleDetection.GameConnectedOrPaused:
                        mode = "resumes on game connected or pause";
                        break;
                    case IdleDetection.GameConnectedNotPaused:
                        mode = "resumes only when game is active";
                        break;
                    // Any IdleDetection value without its own case falls back to this generic
                    // wording.
                    default:
                        mode = "resumes on activity";
                        break;
                }

                return timeout + ", " + mode + ", " + startMode;
            }
        }

        /// <summary>
        /// Defaults for a new settings object: safety delays on with a 5 s hold, idle after 30 s,
        /// and start in idle.
        /// </summary>
        private bool showForceOnlineButton = true;
        private int afterConnectMotionDelay = 5;
        private bool checkAxisAssignment = true;
        private bool checkAxisAssignmentRelax = true;
        private OutputStartMode startMode = OutputStartMode.Last;
        private bool useIdleTimeout = true;
        private int idleTimeoutSeconds = 30;
        private bool startInIdle = true;
        private bool useSafetyDelays = true;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
