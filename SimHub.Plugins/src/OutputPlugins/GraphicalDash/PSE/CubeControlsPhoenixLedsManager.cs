/*
 * Opens a CubeControlsLedsDriverV2 for the product id and mapper given at construction; the other
 * GetDevice arguments are fixed.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class CubeControlsPhoenixLedsManager : LedsGenericManager<CubeControlsLedsDriverV2>
    {
        /// <summary>
        /// Leaves Pid at 0 and Mapper null, and GetDriver passes both to GetDevice as they are.
        /// </summary>
        public CubeControlsPhoenixLedsManager() { }

        public CubeControlsPhoenixLedsManager(int vid, int pid, IPhysicalMapper mapper) : base(vid, pid)
        {
            // Stored here as well as in the base, because GetDriver passes it on to GetDevice.
            this.Pid = pid;
            this.Mapper = mapper;
        }

        public int Pid { get; }
        public IPhysicalMapper Mapper { get; }

        #region LedsGenericManager
        public override CubeControlsLedsDriverV2 GetDriver()
        {

            return (CubeControlsLedsDriverV2)CubeControlsLedsDriverV2.GetDevice(
                this.Mapper,
                this.Pid,
                -1,
                9,
                51314,
                21
            );
        }
        #endregion
    }
}
