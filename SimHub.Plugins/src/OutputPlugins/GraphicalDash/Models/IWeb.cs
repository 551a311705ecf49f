/*
 * Web exchange: build outgoing data from the previous data and visibility, accept incoming string
 * data.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface IWeb
    {
        object GetWebData(object previous, bool visible);

        void IncomingData(string data);

        string FinalWebID { get; }
    }
}
