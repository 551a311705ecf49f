/*
 * Pairs a rejected data record with the text reason for its rejection.
 */
namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class Reject
    {
        public string Reason;
        public DataRecord Record;
    }
}
