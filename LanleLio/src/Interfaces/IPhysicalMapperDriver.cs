using LanleLio.Mapper;

namespace LanleLio.Interfaces
{
    /// <summary>
    /// A driver that tells which physical mapper it lights its LEDs with.
    /// </summary>
    public interface IPhysicalMapperDriver
    {
        IPhysicalMapper GetPhysicalMapper();
    }
}
