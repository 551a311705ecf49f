namespace GameReaderCommon
{
    /// <summary>
    /// Carries only the manager whose session restarted.
    /// </summary>
    public delegate void SessionRestartDelegate(IGameManager manager);
}
