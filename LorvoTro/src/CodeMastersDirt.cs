/*
 * Builds settings profiles for Dirt, GRID and the newer F1 titles on
 * CodeMastersDirtInstallManager, which targets a udp node under
 * /hardware_settings_config/motion_platform. The Dirt 4, GRID (2019), GRID Legends and Dirt Rally
 * subclasses change only GameName, and DiRT Rally 2.0 also lists its own settings files. The F1
 * subclasses from 2017 on move the parent path to /hardware_settings_config/motion and keep the
 * inherited udp node. Their expected values add udp_reduced_rate, update_rate and, from 2018 on, a
 * year-specific udp_format. Dirt2, Dirt3 and DiRT Showdown replace the path, node name and values
 * with the older root-level motion layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Xml.XPath;
using Newtonsoft.Json.Linq;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using GameReaderCommon;
using TaltaZa;
using static CrewChiefV4.CodeMasters.CodeMastersStructs;
using static CrewChiefV4.GameStateData;
using System.Security.Principal;
using System.Windows.Forms;

namespace LorvoTro
{
    /// <summary>
    /// No constructor sets GameName here, and neither UDPNodeValid nor GetSettingFilePath is
    /// overridden, so a subclass that changes only GameName takes both from the base class.
    /// </summary>
    public class CodeMastersDirtInstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion_platform";
        }
        public override IEnumerable<string> UdpNodesName()
        {
            // Every subclass below inherits this single node name except Dirt2, Dirt3 and DiRT
            // Showdown, which yield motion instead.
            yield return "udp";
        }
    }

    /// <summary>
    /// Dirt 4, GRID (2019), GRID Legends and Dirt Rally differ from the parent only in the GameName
    /// their constructors set.
    /// </summary>
    public class CodeMastersDirt4InstallManager : CodeMastersDirtInstallManager
    {
        public CodeMastersDirt4InstallManager()
        {
            GameName = "Dirt 4";
        }
    }

    public class CodeMastersGrid2019InstallManager : CodeMastersDirtInstallManager
    {
        public CodeMastersGrid2019InstallManager()
        {
            GameName = "GRID (2019)";
        }
    }

    public class CodeMastersGridLegendsInstallManager : CodeMastersDirtInstallManager
    {
        public CodeMastersGridLegendsInstallManager()
        {
            GameName = "GRID Legends";
        }
    }

    public class CodeMastersDirtRallyInstallManager : CodeMastersDirtInstallManager
    {
        public CodeMastersDirtRallyInstallManager()
        {
            GameName = "Dirt Rally";
        }
    }

    public class CodeMastersDirtRally2InstallManager : CodeMastersDirtInstallManager
    {
        public CodeMastersDirtRally2InstallManager()
        {
            GameName = "DiRT Rally 2.0";
        }

        /// <summary>
        /// Candidates are yielded lazily in this order: the normal and then the VR settings file in
        /// Documents\My Games\DiRT Rally 2.0, then the same two files in Documents\My Games\Dirt
        /// Rally 2.0 oculus. The oculus folder name is a literal and is not built from GameName.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config_vr.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "Dirt Rally 2.0 oculus", "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "Dirt Rally 2.0 oculus", "hardwaresettings\\hardware_settings_config_vr.xml");
        }
    }
    public class CodemastersF12017InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12017InstallManager()
        {
            GameName = "F1 2017";
        }

        /// <summary>
        /// Only the parent path is overridden; the udp node name still comes from
        /// CodeMastersDirtInstallManager, so F1 2017 targets udp under
        /// /hardware_settings_config/motion.
        /// </summary>
        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }

        /// <summary>
        /// F1 2017 returns the F1 fields without any udp_format, and like F1 2018 and F1 2019 it
        /// keeps the inherited settings file location.
        /// </summary>
        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60"
            };
        }
    }

    public class CodemastersF12018InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12018InstallManager()
        {
            GameName = "F1 2018";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }

        protected override object UDPNodeValid()
        {
            // The values match F1 2017's apart from the added udp_format "2018".
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60",
                udp_format = "2018"
            };
        }
    }

    public class CodemastersF12021InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12021InstallManager()
        {
            GameName = "F1 2021";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }

        /// <summary>
        /// The second candidate appends " Beta" to GameName, giving Documents\My Games\F1 2021
        /// Beta\hardwaresettings\hardware_settings_config.xml; neither folder gets a VR file entry.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName + " Beta", "hardwaresettings\\hardware_settings_config.xml");
        }

        protected override object UDPNodeValid()
        {
            // update_rate is "60hz" here, whereas the other F1 profiles in this file use "60".
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60hz",
                udp_format = "2021"
            };
        }
    }

    public class CodemastersF12023InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12023InstallManager()
        {
            GameName = "F1 23";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }
        /// <summary>
        /// Yields the main settings file and then hardware_settings_config_VR.xml in Documents\My
        /// Games\F1 23; the VR suffix is upper-case here, unlike the lower-case _vr used for DiRT
        /// Rally 2.0.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config_VR.xml");
        }
        /// <summary>
        /// Among the F1 2019, 2020, 22, 23, 24 and 25 profiles, only udp_format changes, carrying
        /// the year; here it is "2023".
        /// </summary>
        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60",
                udp_format = "2023"
            };
        }
    }
    public class CodemastersF12024InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12024InstallManager()
        {
            GameName = "F1 24";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }
        /// <summary>
        /// After the two files under GameName, the beta folder is the literal "F1 24 Beta" rather
        /// than GameName plus " Beta" as in the F1 2020 and F1 2021 classes, so four candidates are
        /// yielded in all.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config_VR.xml");

            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "F1 24 Beta", "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "F1 24 Beta", "hardwaresettings\\hardware_settings_config_VR.xml");
        }
        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60",
                udp_format = "2024"
            };
        }
    }
    public class CodemastersF12025InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12025InstallManager()
        {
            GameName = "F1 25";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }
        /// <summary>
        /// This follows the same four-candidate pattern as F1 24, using the F1 25 and F1 25 Beta
        /// folders.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config_VR.xml");

            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "F1 25 Beta", "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "F1 25 Beta", "hardwaresettings\\hardware_settings_config_VR.xml");
        }
        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60",
                udp_format = "2025"
            };
        }
    }
    public class CodemastersF12026InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12026InstallManager()
        {
            GameName = "F1 25";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }
        /// <summary>
        /// With GameName "F1 25" and the literal F1 25 Beta folder, these four candidates are the
        /// same files the F1 25 class yields; udp_format "2026" is the only difference from that
        /// class.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config_VR.xml");

            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "F1 25 Beta", "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", "F1 25 Beta", "hardwaresettings\\hardware_settings_config_VR.xml");
        }
        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60",
                udp_format = "2026"
            };
        }
    }
    public class CodemastersF12022InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12022InstallManager()
        {
            GameName = "F1 22";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }

        /// <summary>
        /// F1 22 lists only the main and VR files in its own folder, with no beta folder.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config_VR.xml");
        }

        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60",
                udp_format = "2022"
            };
        }
    }

    public class CodemastersF12020InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12020InstallManager()
        {
            GameName = "F1 2020";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }

        /// <summary>
        /// As with F1 2021, the second candidate is GameName plus " Beta", which here is
        /// Documents\My Games\F1 2020 Beta.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName, "hardwaresettings\\hardware_settings_config.xml");
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", GameName + " Beta", "hardwaresettings\\hardware_settings_config.xml");
        }

        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60",
                udp_format = "2020"
            };
        }
    }

    public class CodemastersF12019InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersF12019InstallManager()
        {
            GameName = "F1 2019";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }

        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                udp_reduced_rate = "false",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                update_rate = "60",
                udp_format = "2019",
            };
        }
    }
    public class CodemastersDirt3InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersDirt3InstallManager()
        {
            GameName = "Dirt3";
        }

        /// <summary>
        /// Dirt3, Dirt2 and DiRT Showdown override the parent's layout with the root element as
        /// parent and a single motion node. That means the motion_platform path and udp node from
        /// CodeMastersDirtInstallManager no longer apply to them.
        /// </summary>
        public override string UdpNodesPath()
        {
            return "/hardware_settings_config";
        }

        public override IEnumerable<string> UdpNodesName()
        {
            yield return "motion";
        }

        protected override object UDPNodeValid()
        {
            // udp_mode is the string "1" here, whereas the F1 2012 to 2014 and GRID profiles pass
            // the integer 1; udp_format is "3" for Dirt3 and "1" for Dirt2 and DiRT Showdown.
            return new
            {
                motion_platform = "true",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                udp_mode = "1",
                udp_format = "3"                
            };
        }
    }
    public class CodemastersDirt2InstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersDirt2InstallManager()
        {
            GameName = "Dirt2";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config";
        }

        public override IEnumerable<string> UdpNodesName()
        {
            yield return "motion";
        }

        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                udp_mode = "1",
                udp_format = "1"
            };
        }
    }
    public class CodemastersDirtShowdownInstallManager : CodeMastersDirtInstallManager
    {
        public CodemastersDirtShowdownInstallManager()
        {
            GameName = "DiRT Showdown";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config";
        }

        public override IEnumerable<string> UdpNodesName()
        {
            yield return "motion";
        }

        protected override object UDPNodeValid()
        {
            return new
            {
                motion_platform = "true",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                udp_mode = "1",
                udp_format = "1"
            };
        }
    }
}
