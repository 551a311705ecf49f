namespace GameReaderCommon
{
    /// <summary>
    /// None is the default value, so an unset family reads as None rather than Racing.
    /// Unknown and Undefined are other names of None, used by callers for an unset family.
    /// </summary>
    public enum GameFamily
    {
        None,
        Racing,
        Flight,
        Arcade,
        Motorsports,
        /// <summary>The dash-only pseudo game, which has no lap history (named by the lap history screen).</summary>
        GraphicalDash,
        RF2,
        F1Codemasters,
        Codemasters,
        kTEST_ONLY_EMPTY,
        /// <summary>
        /// Single games whose motion defaults differ from their family's (the motion profiles' target).
        /// </summary>
        AmericasTruck,
        Dirt,
        Dirt4,
        DriveClub,
        RBR,
        WreckFest,
        Unknown = None,
        Undefined = None
    }
}
