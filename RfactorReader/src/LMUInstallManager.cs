/*
 * Install manager that reuses the rFactor 2 plugin setup with global plugin configuration switched
 * off.
 */
using GameReaderCommon;

namespace RfactorReader
{
    public class LMUInstallManager : RF2InstallManager
    {
        public LMUInstallManager(string pakPath) : base(pakPath)
        {

        }

        protected override bool ConfigureGlobal => false;
    }
}
