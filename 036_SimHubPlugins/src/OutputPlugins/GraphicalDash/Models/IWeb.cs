namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public interface IWeb
    {
        object GetWebData(object previous, bool visible);

        void IncomingData(string data);

        string FinalWebID { get; }
    }
}
