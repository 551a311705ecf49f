/*
 * Navigator kinds, none, input or output; None is 0, the default.
 */
namespace SimHub.Plugins.UI
{
    public enum TitledValueNavigatorKind
    {
        None,
        Input,
        Output
    }
}
