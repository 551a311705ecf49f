/*
 * Dash preview styles: SevSeg, LCD or Text.
 */
namespace SimHub.Plugins.OutputPlugins.Dash
{
    public enum PreviewType
    {
        SevSeg,
        LCD,
        Text
    }
}
