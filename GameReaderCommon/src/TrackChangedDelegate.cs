namespace GameReaderCommon
{
    /// <summary>
    /// Handlers receive the new track name together with the manager the change belongs to.
    /// </summary>
    public delegate void TrackChangedDelegate(string newTrack, IGameManager manager);
}
