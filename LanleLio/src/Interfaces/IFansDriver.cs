using LanleLio.Mapper;

namespace LanleLio.Interfaces
{
    /// <summary>
    /// A device driver that drives fans; each fan value runs from 0 to 1.
    /// </summary>
    public interface IFansDriver : IUSBDriver
    {
        /// <summary>
        /// Sends the fan speeds; unless forced, only when they changed. True when something was sent.
        /// </summary>
        bool SendFans(FansState state, bool force);
    }
}
