namespace F4SharedMem.Headers
{
    /// <summary>
    /// Names of the string ids in the simulator's string area, in its numbering; StringStruct
    /// prints an id it does not find here as its number.
    /// </summary>
    public enum StringIdentifier : uint
    {
        BmsExe = 0,
        KeyFile,
        BmsBasedir,
        BmsBinDirectory,
        BmsDataDirectory,
        BmsUIArtDirectory,
        BmsUserDirectory,
        BmsAcmiDirectory,
        BmsBriefingsDirectory,
        BmsConfigDirectory,
        BmsLogsDirectory,
        BmsPatchDirectory,
        BmsPictureDirectory,
        ThrName,
        ThrCampaigndir,
        ThrTerraindir,
        ThrArtdir,
        ThrMoviedir,
        ThrUisounddir,
        ThrObjectdir,
        Thr3ddatadir,
        ThrMisctexdir,
        ThrSounddir,
        ThrTacrefdir,
        ThrSplashdir,
        ThrCockpitdir,
        ThrSimdatadir,
        ThrSubtitlesdir,
        ThrTacrefpicsdir,
        AcName,
        AcNCTR
    }
}
