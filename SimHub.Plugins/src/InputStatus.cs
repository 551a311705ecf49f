/*
 * Declares a public class with no fields, properties or methods.
 */
namespace SimHub.Plugins
{
    public class InputStatus
    {
    }
}
