/*
 * Lets any implementing model expose a readable and writable flag for powering off at exit.
 */
namespace SimHub.Plugins.SimuLight.Models
{
    public interface IPowerOffAtExit
    {
        bool PowerOffAtExit { get; set; }
    }
}
