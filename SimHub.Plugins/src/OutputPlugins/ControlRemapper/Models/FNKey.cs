/*
 * FN keys one to four, with None at zero; each value matches its number.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public enum FNKey
    {
        None = 0,
        FN1 = 1,
        FN2 = 2,
        FN3 = 3,
        FN4 = 4
    }
}
