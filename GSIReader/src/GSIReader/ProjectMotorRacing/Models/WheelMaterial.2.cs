namespace GSIReader.ProjectMotorRacing.Models
{
    /// <summary>
    /// Values are fixed identifiers matched against the material reported for each wheel; they are
    /// not ordered or contiguous.
    /// </summary>
    public enum WheelMaterial
    {
        /// <summary>
        /// Used when no more specific material applies; an unlisted number casts to a value with no
        /// name.
        /// </summary>
        __default__ = 139081, // 0x00022009
        ROAD_CSM = 102893, // 0x00019129
        ROADAV_CSM = 130292, // 0x0001FCB4
        ROADP_CSM = 117087, // 0x0001C89F
        CONC_CSM = 102559, // 0x0001901F
        CONCS_CSM = 117122, // 0x0001C8C2
        ROADC_CSM = 115488, // 0x0001C260
        RUNOFFROAD_CSM = 187585, // 0x0002DC41
        LGROAD_CSM = 129785, // 0x0001FAB9
        B1ROAD_CSM = 122115, // 0x0001DD03
        B2ROAD_CSM = 122235, // 0x0001DD7B
        B3ROAD_CSM = 122355, // 0x0001DDF3
        DAMROAD1_CSM = 148734, // 0x00024444
        COBBLES_CSM = 142422, // 0x00022D56
        B1COBBLES_CSM = 162260, // 0x000279D4
        RMBL_CSM = 103750, // 0x00019486
        RMBM_CSM = 103872, // 0x00019500
        RMBH_CSM = 103262, // 0x0001929E
        H1RMBL_CSM = 123700, // 0x0001E234
        RUBRMBL_CSM = 145755, // 0x000239DB
        DRAIN_CSM = 116145, // 0x0001C671
        MARBLES_CSM = 143868, // 0x00023184
        GCRETE_CSM = 129951, // 0x0001FB5F
        ASTRO_CSM = 119428, // 0x0001D244
        GRASS_CSM = 118337, // 0x0001CDC1
        GRV_CSM = 91867, // 0x00016709
        SAND_CSM = 102905, // 0x00019159
        DIRT_CSM = 104516, // 0x0001984C
        BDIRT_CSM = 117031, // 0x0001C867
        RSAND1_CSM = 123805, // 0x0001E29D
        RSAND2_CSM = 123929, // 0x0001E319
        TWALL_CSM = 118769, // 0x0001D001
        CWALL_CSM = 116746, // 0x0001C74A
        GRDR_CSM = 104015, // 0x000194CF
        FNCE_CSM = 101709, // 0x00018ACD
        TPRO_CSM = 106650, // 0x0001A09A
        SWALL_CSM = 118650, // 0x0001CF7A
        ICE_CSM = 88248, // 0x00015738
        CAR_CARBON = 127785, // 0x0001F269
        CAR_PLASTIC = 143531, // 0x00023069
        CAR_STEEL = 116401, // 0x0001C771
    }
}
