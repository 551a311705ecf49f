using Newtonsoft.Json;

namespace Simhub.Plugins.Motion.Models
{
	/// <summary>
	/// JsonIgnore keeps PortDescription out of JSON serialized with Newtonsoft.Json.
	/// </summary>
	public interface IPortInformation
	{
        /// <summary>
        /// Gets the port description.
        /// </summary>
        [JsonIgnore]
		string PortDescription { get; }
	}
}
