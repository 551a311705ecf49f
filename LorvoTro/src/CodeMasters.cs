/*
 * Gives each older Codemasters title its own settings profile as a subclass of
 * CodeMastersInstallManagerBase. Each class sets GameName in its constructor and returns the path
 * to a parent element in the hardware settings XML. It also yields the names of the child nodes to
 * target under that element. Finally it builds an anonymous object of expected motion settings,
 * taking the port from the inherited UDPPort. F1 2015 and F1 2016 place their nodes under a motion
 * element; the others use a motion node directly under the root. Only the GRID class supplies its
 * own settings file location.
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
using System.Windows.Forms;

namespace LorvoTro
{
    public class CodemasterF12016InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12016InstallManager()
        {
            // GameName is used as a folder name when settings file paths are built, as the GRID
            // override below shows; this class keeps the inherited path logic.
            GameName = "F1 2016";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }

        public override IEnumerable<string> UdpNodesName()
        {
            // F1 2016 yields four node names, udp0, udp1, udp3 and udp4, all under the same parent
            // path, while F1 2015 yields only udp; callers receive them lazily in this order.
            yield return "udp0";
            yield return "udp1";
            yield return "udp3";
            yield return "udp4";
        }

        protected override object UDPNodeValid()
        {
            return new
            {
                motion = "true",
                ip = "127.0.0.1",
                port = UDPPort.ToString()
            };
        }
    }
    public class CodemasterF12015InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12015InstallManager()
        {
            GameName = "F1 2015";
        }

        public override string UdpNodesPath()
        {
            return "/hardware_settings_config/motion";
        }

        public override IEnumerable<string> UdpNodesName()
        {
            yield return "udp";
        }

        protected override object UDPNodeValid()
        {
            return new
            {
                motion = "true",
                ip = "127.0.0.1",
                port = UDPPort.ToString()
            };
        }
    }
    public class CodemasterF12014InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12014InstallManager()
        {
            GameName = "FormulaOne2014";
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
            // From here on the profiles use the key motion_platform instead of motion and add
            // udp_mode and udp_format; udp_mode is the integer 1, while port and the other values
            // are strings.
            return new
            {
                motion_platform = "true",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                udp_mode = 1,
                udp_format = "3"
            };
        }
    }
    public class CodemasterF12013InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12013InstallManager()
        {
            GameName = "FormulaOne2013";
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
                udp_mode = 1,
                udp_format = "3"
            };
        }
    }
    public class CodemasterF12012InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public CodemasterF12012InstallManager()
        {
            GameName = "FormulaOne2012";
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
            // F1 2012 differs from F1 2013 and F1 2014 only in udp_format, "2" instead of "3";
            // GRID 2 and GRID use "1" and GRID Autosport uses "3".
            return new
            {
                motion_platform = "true",
                ip = "127.0.0.1",
                port = UDPPort.ToString(),
                udp_mode = 1,
                udp_format = "2"
            };
        }
    }
    public class Grid2InstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public Grid2InstallManager()
        {
            GameName = "GRID 2";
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
                udp_mode = 1,
                udp_format = "1"
            };
        }
    }
    public class GridAutosportInstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public GridAutosportInstallManager()
        {
            GameName = "GRID Autosport";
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
                udp_mode = 1,
                udp_format = "3"
            };
        }
    }
    public class RaceDriverGridInstallManager : CodeMastersInstallManagerBase, IGameInstallManager
    {
        public RaceDriverGridInstallManager()
        {
            GameName = "GRID";
        }

        /// <summary>
        /// SpecialFolder.Personal is the user's Documents folder, and Path.Combine keeps the
        /// embedded backslash, so the last argument adds two levels: with GameName "GRID" the
        /// single candidate is
        /// Documents\Codemasters\GRID\hardwaresettings\hardware_settings_config.xml.
        /// </summary>
        protected override IEnumerable<string> GetSettingFilePath()
        {
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Codemasters", GameName, "hardwaresettings\\hardware_settings_config.xml");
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
                udp_mode = 1,
                udp_format = "1"
            };
        }
    }
}
