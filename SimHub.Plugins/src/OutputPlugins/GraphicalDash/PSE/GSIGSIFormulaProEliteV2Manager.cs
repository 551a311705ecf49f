/*
 * Builds the driver for pid 0x1008 from a PhysicalMapper of seventeen ButtonGroupMaps with indices
 * 0 to 16 in order, followed by LedRangeMap(0, 20). The pid given to the base is repeated in
 * GetDevice, alongside the RequestedSerialNumber inherited from GSISimOSManager.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSIGSIFormulaProEliteV2Manager : GSISimOSManager
    {
        public GSIGSIFormulaProEliteV2Manager() : base(0x35F9, 0x1008)
        {
        }        
        
        /// <summary>
        /// Unlike GSISimOSHyperP1Manager, where all seventeen groups take 4, the second arguments
        /// here are uneven. Groups 0, 2, 3 and 4 take 5, group 1 takes 4, groups 7 and 13 take 1,
        /// and the other ten take 2, for a total of 46.
        /// </summary>
        public override LanleLio.GSISimOSDriver GetDriver() => LanleLio.GSISimOSDriver.GetDevice(
            new LanleLio.Mapper.PhysicalMapper(
                new LanleLio.Mapper.ButtonGroupMap(0, 5),
                new LanleLio.Mapper.ButtonGroupMap(1, 4),
                new LanleLio.Mapper.ButtonGroupMap(2, 5),
                new LanleLio.Mapper.ButtonGroupMap(3, 5),
                new LanleLio.Mapper.ButtonGroupMap(4, 5),

                new LanleLio.Mapper.ButtonGroupMap(5, 2),
                new LanleLio.Mapper.ButtonGroupMap(6, 2),
                
                new LanleLio.Mapper.ButtonGroupMap(7, 1),
                
                new LanleLio.Mapper.ButtonGroupMap(8, 2),
                new LanleLio.Mapper.ButtonGroupMap(9, 2),
                
                new LanleLio.Mapper.ButtonGroupMap(10, 2),
                new LanleLio.Mapper.ButtonGroupMap(11, 2),
                
                new LanleLio.Mapper.ButtonGroupMap(12, 2),
                new LanleLio.Mapper.ButtonGroupMap(13, 1),
                
                new LanleLio.Mapper.ButtonGroupMap(14, 2),
                new LanleLio.Mapper.ButtonGroupMap(15, 2),
                
                new LanleLio.Mapper.ButtonGroupMap(16, 2),
                
                new LanleLio.Mapper.LedRangeMap(0, 20)),
            0x1008, RequestedSerialNumber);

    }
}
