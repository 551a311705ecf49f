/*
 * Holds one queued page with its delay and first-display tick value.
 */
namespace SimHub.Plugins.OutputPlugins.Nextion
{
	class StaticQueueItem<T>
	{
		public T page;

		public long firstDisplay = -1;

		public int delay;
	}
}
