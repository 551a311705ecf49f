/*
 * Template parser contract: a display is given by SetDisplay, template and mapping file paths and
 * a Debug flag are read-only, and LedStart and LedCount are settable ints. Dispose is declared
 * directly, not through IDisposable, so using blocks cannot take it.
 */
using IniParser.Model;
using JernejK.NextionNET.Driver;
using NextionCommon.Mapping;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.Nextion.Common;
using SimHub.Plugins.OutputPlugins.Nextion.Roles;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public interface INextionTemplateParserBase
    {
        bool Debug { get;  }
        int LedCount { get; set; }

        void Dispose();
        void Execute();
        void SetDisplay(INextionDisplayEx disp);

        string TemplateFile { get; }
        string MappingFile { get; }
        int LedStart { get; set; }

    }
}
