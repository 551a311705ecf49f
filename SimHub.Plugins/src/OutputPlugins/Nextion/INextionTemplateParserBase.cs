/*
 * A template parser that works on a display passed to SetDisplay. It exposes the template and
 * mapping file paths, a debug flag and a settable LED start and count, along with Execute and
 * Dispose.
 */
using JernejK.NextionNET.Driver;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public interface INextionTemplateParserBase
    {
        void Dispose();
        void Execute();
        void SetDisplay(INextionDisplayEx disp);
        bool Debug { get; }
        string TemplateFile { get; }
        string MappingFile { get; }
        int LedStart { get; set; }
        int LedCount { get; set; }
    }
}
