/*
 * Base of the endpoint results; Error holds an HTTP error body that Reader captured.
 */
namespace SimHub.Plugins.DataPlugins.OctoPrint
{
    public class ResultBase
    {
        public string Error { get; set; }
    }
}
