/*
 * Holds one aggregated record together with the records that were used and those rejected with
 * reasons.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
	public class AggregateResult
	{
		public DataRecord Result;
		
		public List<DataRecord> UsedRecords = new List<DataRecord>();

		public List<Reject> RejectedRecords = new List<Reject>();
	}
}
