/*
 * A plain data holder pairing a map file name with its display text.
 */
namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class MapListItemModel
    {
        public string FileName { get; set; }
        public string DisplayName { get; set; }
    }
}
