/*
 * Result object with a message, a success flag and a payload, each marked DataMember for
 * serialization.
 */
using System.Runtime.Serialization;

namespace SimHub.Plugins
{
	public class JavascriptResponseEx
	{
		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public bool Success { get; set; }

		[DataMember]
		public object Result { get; set; }
	}
}
