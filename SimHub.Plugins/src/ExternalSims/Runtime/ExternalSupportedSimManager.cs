/*
 * Exposes one external sim manifest as a selectable game entry. Code is fixed from the manifest's
 * UniqueId at construction. SetManifest can later swap in an updated manifest, rebuilding the
 * launcher, process list, game family, reader list and logo, and raising property change
 * notifications so bound views refresh. CreateReader picks the game manager class from the
 * manifest's ManagerVersion.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using GameReaderCommon;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    public class ExternalSupportedSimManager : SupportedGameManager
    {
        /// <summary>
        /// Cached copy of the logo. Null means the next LogoPath read makes a new copy.
        /// </summary>
        string tmpLogoPath;
        string[] processes;
        private ExternalSimManifest manifest;

        public ExternalSupportedSimManager(ExternalSimManifest manifest)
        {
            // Derived from UniqueId only, so a manifest update with the same id keeps the same
            // code.
            Code = "External_" + manifest.UniqueId.ToString();
            SetManifest(manifest);
        }

        public void SetManifest(ExternalSimManifest manifest)
        {
            Manifest = manifest;
            Name = manifest.Name;
            GameFeatures = GameFeatures.BasicTelemetry;
            Launcher = CreateLauncher();
            // Blank process names are dropped. ProcessNames returns this array, or an empty one
            // before it is set.
            processes = Manifest.DetectionProcesses.Select(i => i.ProcessName).Where(i => !string.IsNullOrWhiteSpace(i)).ToArray();
            GameFamily = manifest.TelemetryBehaviour.GameFamily;
            RefreshPicture();
            InitReaders();
            RaisePropertyChanged(this, "ProcessNames");
        }

        public override bool IsShortcutOnly => true;
        /// <summary>
        /// With no detection process listed, the sim cannot be switched to automatically.
        /// </summary>
        public override bool AutomaticSwitchingAllowed => Manifest.DetectionProcesses.Any();


        public override GameReaderCommon.IGameManager CreateReader(SupportedGameManagerGameReader reader)
        {
            // Any version other than V2 or V3 falls back to the base ExternalSimManager.
            return Manifest.ManagerVersion switch
            {
                ExternalSimManagerVersion.V3 => new ExternalSimManagerV3(Manifest),
                ExternalSimManagerVersion.V2 => new ExternalSimManagerV2(Manifest),
                _ => new ExternalSimManager(Manifest),
            };
        }

        private void InitReaders()
        {
            Readers = new List<SupportedGameManagerGameReader> {
                new SupportedGameManagerGameReader
                    {
                        // There is one reader, and its forward port is the next port up; a default
                        // port of 9000 gives 9001.
                        ReaderName = "Default",
                        SubCode = Code,
                        TypeFactory = () => typeof(object),
                        DefaultUdpPort = Manifest.DefaultUDPPort,
                        DefaultUdpForwardPort = Manifest.DefaultUDPPort + 1
                    }
            };
        }

        public override string[] ProcessNames => processes ?? new string[0];

        public void RefreshPicture()
        {
            // Clearing the cache makes the next LogoPath read copy the logo again, which picks up
            // a changed file.
            tmpLogoPath = null;
            RaisePropertyChanged(this, "LogoPath");
            RaisePropertyChanged(this, "Thumbnail");
        }

        public ExternalSimManifest Manifest
        {
            get => manifest;
            private set
            {
                // Assigning an equal manifest raises no notifications.
                if (Equals(manifest, value)) return;
                manifest = value;
                RaisePropertyChanged("AutomaticSwitchingAllowed");
                RaisePropertyChanged("LogoPath");
                RaisePropertyChanged("Manifest");
            }
        }

        public override string LogoPath
        {
            get
            {
                var path = GetVirtualLogoPath();
                if (File.Exists(path))
                {
                    if (tmpLogoPath == null)
                    {
                        // The path is relative, so the copy lands in a temp folder under the
                        // process's current directory. A unique name keeps it from clashing with
                        // earlier copies.
                        tmpLogoPath = "temp\\" + Guid.NewGuid().ToString();
                        File.Copy(path, tmpLogoPath);
                    }
                    return Path.GetFullPath(tmpLogoPath);
                }
                // Falls back to the base logo when the manifest's logo file doesn't exist.
                return base.LogoPath;
            }
        }

        public string GetVirtualLogoPath()
        {
            return Manifest.GetLogoPath();
        }
    }
}
