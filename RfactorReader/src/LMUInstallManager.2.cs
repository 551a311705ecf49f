namespace RfactorReader
{
    public class LMUInstallManager : RF2InstallManager
    {
        public LMUInstallManager( string pakPath ) : base( pakPath )
        {
        }

        /// <summary>
        /// Overrides the base flag with a constant true, so every instance reports it.
        /// </summary>
        protected override bool ConfigureGlobal => true;
    }
}
