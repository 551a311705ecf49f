/*
 * File-system change kinds plus a LOG kind; CHANGED is first, so it is the default 0.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.NCalcTemplating.VSCode.FileSystem
{
    public enum ChangeType
    {
        CHANGED,
        CREATED,
        DELETED,
        LOG
    }
}
