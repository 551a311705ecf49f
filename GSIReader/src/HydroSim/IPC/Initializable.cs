/*
 * Contract for types that expose a parameterless Initialize step.
 */
namespace HydroSim.IPC
{
    public interface Initializable
    {
        void Initialize();
    }
}
