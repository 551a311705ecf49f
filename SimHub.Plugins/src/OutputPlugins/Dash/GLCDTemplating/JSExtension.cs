/*
 * Holds two enums: bit flags for where JS extensions are loaded from, and the kinds of file-system
 * change.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// Flags lets the values combine; for example, Local | Embedded is 1 + 4 = 5, and None (0)
    /// means nothing is loaded.
    /// </summary>
    [Flags]
    public enum JsExtensionsLoading
    {
        None = 0,
        Local = 1 << 0,
        Global = 1 << 1,
        Embedded = 1 << 2
    }
}

namespace SimHub.Plugins.OutputPlugins.Dash.NCalcTemplating.VSCode.FileSystem
{
    public enum ChangeType
    {
        CHANGED,
        CREATED,
        DELETED,
        LOG,
    }
}
