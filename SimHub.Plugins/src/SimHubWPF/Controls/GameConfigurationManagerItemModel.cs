/*
 * View model behind the game configuration dialog. It raises change notifications for the
 * bindings, including derived flags when their source changes. `Refresh` pulls the install
 * manager, the install status and the folder protection flag from the current reader and the
 * static detector. Each setter returns early on an unchanged value, so a timer-driven refresh only
 * notifies real changes.
 */
using GameReaderCommon;
using SimHub.Plugins;
using System;
using System.ComponentModel;

namespace SimHubWPF.Controls
{
    public class GameConfigurationManagerItemModel : INotifyPropertyChanged
    {
        private SupportedGameManager _supportedGameManager;
        private IGameInstallManager _installManager;
        private GameInstallStatus _status;
        private bool _IsFolderProtectionEnabled;
        private bool _showTelemetryUI;

        public SupportedGameManager SupportedGameManager
        {
            get => _supportedGameManager;
            set
            {
                if (Equals(_supportedGameManager, value))
                {
                    return;
                }
                _supportedGameManager = value;
                // `NoConfigurationRequired` is computed from this value and the install manager,
                // so its change is announced too.
                this.OnPropertyChanged(nameof(NoConfigurationRequired));
                this.OnPropertyChanged(nameof(SupportedGameManager));
            }
        }

        public IGameInstallManager InstallManager
        {
            get => _installManager;
            set
            {
                if (Equals(_installManager, value))
                {
                    return;
                }
                _installManager = value;
                this.OnPropertyChanged(nameof(NoConfigurationRequired));
                this.OnPropertyChanged(nameof(InstallManager));
            }
        }

        public GameInstallStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                {
                    return;
                }
                _status = value;
                // All of the status-based flags are announced whenever the status changes, because
                // none of them is stored separately.
                this.OnPropertyChanged(nameof(IsConfigured));
                this.OnPropertyChanged(nameof(IsInstalled));
                this.OnPropertyChanged(nameof(IsNotConfigured));
                this.OnPropertyChanged(nameof(IsNotDetected));
                this.OnPropertyChanged(nameof(Status));
            }
        }

        public bool IsConfigured => Status == GameInstallStatus.Installed;
        public bool IsFolderProtectionEnabled
        {
            get => _IsFolderProtectionEnabled;
            set
            {
                if (_IsFolderProtectionEnabled == value)
                {
                    return;
                }
                _IsFolderProtectionEnabled = value;
                this.OnPropertyChanged(nameof(IsFolderProtectionEnabled));
            }
        }
        /// <summary>
        /// True for a working configuration, for one that needs an update and for a game found
        /// without an install manager.
        /// </summary>
        public bool IsInstalled =>
            Status == GameInstallStatus.Installed ||
            Status == GameInstallStatus.NeedUpdate ||
            Status == GameInstallStatus.GameInstalled;

        public bool IsNotConfigured => Status == GameInstallStatus.NeedUpdate;

        /// <summary>
        /// True only when there is neither an install manager nor a help path, so there is nothing
        /// to set up or read.
        /// </summary>
        public bool NoConfigurationRequired =>
            InstallManager == null &&
            String.IsNullOrEmpty(SupportedGameManager.CurrentReader.HelpPath);

        public bool IsNotDetected => Status == GameInstallStatus.GameNotDetected;

        public bool ShowTelemetryUI
        {
            get => _showTelemetryUI;
            internal set
            {
                if (_showTelemetryUI == value)
                {
                    return;
                }
                _showTelemetryUI = value;
                this.OnPropertyChanged(nameof(ShowTelemetryUI));
            }
        }

        /// <summary>
        /// With an install manager, the status comes from it. Without one, the status only says
        /// whether an install path was detected. For example, a found path and no manager gives
        /// `GameInstalled`.
        /// </summary>
        public void Refresh()
        {
            this.InstallManager = SupportedGameManager.CurrentReader.GetInstallManager();
            if (this.InstallManager != null)
            {
                Status = this.InstallManager.GameInstallStatusSafe();
            }
            else
            {
                Status = SupportedGameManager.DetectedInstallPath != null ? GameInstallStatus.GameInstalled : GameInstallStatus.GameNotDetected;
            }
            IsFolderProtectionEnabled = ProtectedFolderAlert.IsFolderProtectionEnabled;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
