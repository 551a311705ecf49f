namespace GameReaderCommon
{
    /// <summary>
    /// None is the default value, so an unset family reads as None rather than Racing.
    /// </summary>
    public enum GameFamily
    {
        None,
        Racing,
        Flight,
        Arcade
    }
}
