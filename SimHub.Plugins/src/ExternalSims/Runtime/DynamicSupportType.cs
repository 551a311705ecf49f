/*
 * Chooses whether any single requirement or all requirements must be met.
 */
namespace SimHub.Plugins.ExternalSims.Runtime
{
    public enum DynamicSupportType
    {
        RequiresAny,
        RequiresAll
    }
}
