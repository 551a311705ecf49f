namespace SimHub.Plugins.Devices.Regisry
{
    /// <summary>
    /// Brand labels of the device registries (DeviceDescriptor.Brand groups the devices by this text) and the variant
    /// descriptions shared by several registries (DeviceDescriptor.VariantDescription).
    /// </summary>
    public static class Brands
    {
        /// <summary>
        /// Each value is the text devices are grouped and shown under, so changing one regroups
        /// every descriptor that uses it, and two constants with the same text would fall into one
        /// group.
        /// </summary>
        public const string BrandSymProjects = "SymProjects";
        public const string BrandSRH = "SRH";
        public const string BrandDalratra = "Dalratra";
        /// <summary>
        /// The part in brackets belongs to the label, so it shows in the group name and counts when
        /// devices are grouped.
        /// </summary>
        public const string BrandLcdinfo = "Lcdinfo (USBD480)";
        public const string BrandTuringSmartScreen = "Turing Smart Screen";
        public const string BrandUnbranded = "Unbranded";
        public const string BrandCorsair = "Corsair";
        public const string BrandGridAlnonor = "Grid / ALNONOR";
        public const string BrandBravitia = "Bravitia";
        public const string Brand3DRAP = "3DRap";
        public const string BrandVPG = "VPG Sim";
        public const string BrandCubeControls = "Cube Controls";
        public const string BrandPrecisionSimEngineering = "Precision Sim Engineering";
        public const string BrandSimutec = "Simutec";
        public const string BrandQuaronex = "QuaroNex";
        public const string BrandRenvenexRacing = "Renvenex Racing";
        public const string BrandInnato = "Innato";
        public const string BrandAX206 = "AX206 (Generic)";
        public const string BrandGomezSimIndustries = "Gomez Sim Industries";
        public const string BrandSimCore = "SimCore";
        public const string BrandFennovikEngineering = "Fennovik Engineering";
        public const string BrandSimagic = "Simagic";
        public const string BrandTorveNor = "TorveNor";
        public const string BrandMelnoVio = "MelnoVio";
        public const string BrandGeneric = "Generic";
        public const string BrandRacingFuelAcademy = "Racing Fuel Academy";
        public const string BrandPXN = "PXN";
        /// <summary>
        /// This label is used under this name as it stands.
        /// </summary>
        public const string BasePerformanceSimulators = "Base Performance Simulators";
        public const string BrandEsportsim = "Esportsim";
        public const string BrandDeltaSimTechnologies = "Delta Sim Technologies";
        public const string BrandAcelith = "Acelith";
        public const string BrandVNM = "VNM";
        public const string BrandThermaltake = "Thermaltake";
        public const string BrandRacingComponents = "Racing Components";
        public const string BrandNitroConcepts = "Nitro Concepts";
        public const string Brand3DNordaVo = "3DNordaVo";
        public const string BrandTurn = "Turn";
        public const string BrandStarry = "Starry";
        public const string BrandSimRep = "SimRep";
        public const string BrandRazer = "Razer";
        public const string BrandPrintedSimRacing = "Printed Sim Racing";
        public const string BrandMurico = "Murico";
        public const string BrandHeusinkveld = "Heusinkveld";
        public const string BrandDRAROVIO = "DRAROVIO";
        public const string BrandCPS = "CPS";
        public const string BrandAsetek = "Asetek";
        public const string BrandApexSimRacing = "Apex Sim Racing";

        /// <summary>
        /// Shared by several registries, so changing this text changes the variant description of
        /// all their devices at once.
        /// </summary>
        public const string SimpleVariant = "Simple";

        public const string AdvancedVariant = "Advanced";
    }
}
