/*
 * Defines four Codemasters game managers, each tied by its attribute to an install manager type
 * and passing false to its base constructor. Three share one base class, while the Grid 2 manager
 * extends a different base and overrides the car model lookup.
 */
using System.Xml.Serialization;

using Newtonsoft.Json.Linq;
using Microsoft.Win32;

using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodeMastersGrid2019InstallManager))]
    public class CodemastersGrid2019Manager : CodemastersManager
    {
        public CodemastersGrid2019Manager() : base(false)
        {
        }
    }
    
    [GameInstallManager(typeof(CodeMastersGridLegendsInstallManager))]
    public class CodemastersGridLegendsManager : CodemastersManager
    {
        public CodemastersGridLegendsManager() : base(false)
        {
        }
    }

    [GameInstallManager(typeof(GridAutosportInstallManager))]
    public class CodemastersGridAutosportManager : CodemastersManager
    {
        public CodemastersGridAutosportManager() : base(false)
        {
        }

    }

    [GameInstallManager(typeof(Grid2InstallManager))]
    public class CodemastersGrid2Manager : CodemastersExtradata1Manager
    {
        public CodemastersGrid2Manager() : base(false)
        {
        }

        /// <summary>
        /// This override always returns null, so it never supplies a car model string.
        /// </summary>
        protected override string GD_CarModel()
        {
            return null;
        }
    }
}
