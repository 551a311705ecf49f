/*
 * Adds to the base driver contract a send of an LedDeviceState with optional forced refresh.
 */
using LanleLio.Mapper;

namespace LanleLio.Interfaces
{
    public interface ILedButtonsDriver : ILedDriverBase
    {
        bool SendLeds(LedDeviceState state, bool forceRefresh);
    }
}
