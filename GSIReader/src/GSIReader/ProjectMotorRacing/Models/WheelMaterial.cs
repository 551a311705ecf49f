/*
 * Maps surface and material names to fixed int codes. The codes are neither contiguous nor
 * ordered, so a raw int read from data must match one of them exactly. Casting an unlisted int
 * still succeeds and gives an unnamed value, which Enum.IsDefined can detect.
 */
namespace GSIReader.ProjectMotorRacing.Models
{
    public enum WheelMaterial : int
    {
        /// <summary>
        /// __default__ is an ordinary member with its own code, not the enum's zero value;
        /// default(WheelMaterial) is 0, which no member here uses.
        /// </summary>
        __default__ = 139081,
        ROAD_CSM = 102893,
        ROADAV_CSM = 130292,
        ROADP_CSM = 117087,
        CONC_CSM = 102559,
        CONCS_CSM = 117122,
        ROADC_CSM = 115488,
        RUNOFFROAD_CSM = 187585,
        LGROAD_CSM = 129785,
        B1ROAD_CSM = 122115,
        B2ROAD_CSM = 122235,
        B3ROAD_CSM = 122355,
        DAMROAD1_CSM = 148734,
        COBBLES_CSM = 142422,
        B1COBBLES_CSM = 162260,
        RMBL_CSM = 103750,
        RMBM_CSM = 103872,
        RMBH_CSM = 103262,
        H1RMBL_CSM = 123700,
        RUBRMBL_CSM = 145755,
        DRAIN_CSM = 116145,
        MARBLES_CSM = 143868,
        GCRETE_CSM = 129951,
        ASTRO_CSM = 119428,
        GRASS_CSM = 118337,
        GRV_CSM = 91867,
        SAND_CSM = 102905,
        DIRT_CSM = 104516,
        BDIRT_CSM = 117031,
        RSAND1_CSM = 123805,
        RSAND2_CSM = 123929,
        TWALL_CSM = 118769,
        CWALL_CSM = 116746,
        GRDR_CSM = 104015,
        FNCE_CSM = 101709,
        TPRO_CSM = 106650,
        SWALL_CSM = 118650,
        ICE_CSM = 88248,
        CAR_CARBON = 127785,
        CAR_PLASTIC = 143531,
        CAR_STEEL = 116401,
    }
}
