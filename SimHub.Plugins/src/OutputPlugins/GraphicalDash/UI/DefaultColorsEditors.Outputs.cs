// Default colours editors named by output devices whose LED picture is not in the repo: each is the plainest working
// editor (R7 decision 3).
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public class RenvenexMcLarenArturaSPORTSCColorEditor : DefaultColorsEditorPlain { }
}
