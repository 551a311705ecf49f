/*
 * Node for a track point with distance, linked to its previous and next entries.
 */
using GameReaderCommon;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
	public class TreeEntry
	{
		public double Distance { get; set; }

		public PositionItem Point;

		public TreeEntry PreviousEntry;

		public TreeEntry NextEntry;
	}
}
