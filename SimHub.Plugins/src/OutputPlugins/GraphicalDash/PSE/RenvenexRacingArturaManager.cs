/*
 * Opens a RenvenexRacingArturaDriver for the product id and mapper given at construction.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class RenvenexRacingArturaManager : LedsGenericManager<RenvenexRacingArturaDriver>
    {
        private readonly int pid;
        private readonly IPhysicalMapper mapper;

        /// <summary>
        /// Leaves pid at 0 and mapper null for GetDriver.
        /// </summary>
        public RenvenexRacingArturaManager() : base()
        {

        }

        /// <summary>
        /// Passes 13806 as the base's first argument, the slot that the three-argument constructor
        /// fills with vid.
        /// </summary>
        public RenvenexRacingArturaManager(int pid, IPhysicalMapper mapper) : base(13806, pid)
        {
            this.pid = pid;
            this.mapper = mapper;
        }

        public RenvenexRacingArturaManager(int vid, int pid, IPhysicalMapper mapper) : base(vid, pid)
        {
            this.pid = pid;
            this.mapper = mapper;
        }

        public override RenvenexRacingArturaDriver GetDriver()
        {
            // Only pid and mapper reach GetDevice; the vid given to the base is not passed on.
            return (RenvenexRacingArturaDriver)RenvenexRacingArturaDriver.GetDevice(this.mapper, this.pid);
        }
    }
}
