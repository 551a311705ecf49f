// Stand-in for the standard firmware's fans and motors commands: they are not in the repo, so SendFans and SendMotors send nothing.
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace LanleLio
{
    public partial class StandardProtocolDriver : IFansDriver, IMotorsDriver
    {
        /// <summary>
        /// Sends nothing: always false.
        /// </summary>
        public bool SendFans(FansState state, bool force = false) => false;

        /// <summary>
        /// Sends nothing: always false.
        /// </summary>
        public bool SendMotors(MotorStates states, bool force) => false;
    }
}
