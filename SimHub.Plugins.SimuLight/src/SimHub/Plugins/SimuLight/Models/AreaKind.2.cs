/*
 * Enumerates six screen-edge positions, including separate bottom-left and bottom-right values.
 */
namespace Simhub.Plugins.SimuLight.Models
{
    public enum AreaKind
    {
        Right, Top, Left, BottomLeft, BottomRight, Bottom
    }
}
