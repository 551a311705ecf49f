/*
 * A plain data holder carrying only a track name.
 */
namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class TrackItem
    {
        #region Properties
        public string TrackName { get; set; }

        #endregion
    }
}
