/*
 * Defines one manager class per Fennovik hardware model, each differing only in the numbers it
 * passes and the input and LED layout it describes. Each constructor hands 1155 and a
 * model-specific product number to its base class, and GetDriver repeats that same pair in
 * FennovikDriver.GetDevice, so the two places must be edited together. GetDriver builds a
 * PhysicalMapper from an optional LedRangeMap and button groups indexed from 0 without gaps, then
 * passes it with a third integer and a serial value. Managers on
 * LedsGenericManagerWithSerialNumber forward the inherited RequestedSerialNumber, while the rest
 * pass null; no class holds state of its own.
 */
using System.Text;
using SimHub.Plugins;
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    #region HYPR

    public class FennovikHYPRManager : LedsGenericManager<FennovikDriver>
    {
        /// <summary>
        /// The product number 51984 must equal the second GetDevice argument below, and 1155 must
        /// equal the last one, or the base class and the driver would refer to different numbers.
        /// </summary>
        public FennovikHYPRManager() : base(1155, 51984) { }

        /// <summary>
        /// Each call constructs a new PhysicalMapper; the result is cast to FennovikDriver so it
        /// matches the generic type argument of the base manager.
        /// </summary>
        public override FennovikDriver GetDriver()
        {
            // Fourteen groups, indices 0 to 13, whose second arguments sum to 64: five groups of
            // 4, four of 6, then five of 4. This layout is identical to the LMP PRO V2 manager's,
            // which differs only in product number.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new LedRangeMap(0, 16),
                    new ButtonGroupMap(0, 4),
                    new ButtonGroupMap(1, 4),
                    new ButtonGroupMap(2, 4),
                    new ButtonGroupMap(3, 4),
                    new ButtonGroupMap(4, 4),
                    new ButtonGroupMap(5, 6),
                    new ButtonGroupMap(6, 6),
                    new ButtonGroupMap(7, 6),
                    new ButtonGroupMap(8, 6),
                    new ButtonGroupMap(9, 4),
                    new ButtonGroupMap(10, 4),
                    new ButtonGroupMap(11, 4),
                    new ButtonGroupMap(12, 4),
                    new ButtonGroupMap(13, 4)),
                51984,
                0,
                null,
                1155);
        }
    }

    #endregion

    #region HYPR PRO

    public class FennovikHYPRProManager : LedsGenericManager<FennovikDriver>
    {
        /// <summary>
        /// The product number 51990 is repeated as the second GetDevice argument and must stay in
        /// step with it.
        /// </summary>
        public FennovikHYPRProManager() : base(1155, 51990) { }

        public override FennovikDriver GetDriver()
        {
            // Same indices as the HYPR layout, but groups 0 to 4 and 9 to 13 take 1 instead of 4,
            // so the second arguments sum to 34 rather than 64.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new LedRangeMap(0, 16),
                    new ButtonGroupMap(0, 1),
                    new ButtonGroupMap(1, 1),
                    new ButtonGroupMap(2, 1),
                    new ButtonGroupMap(3, 1),
                    new ButtonGroupMap(4, 1),
                    new ButtonGroupMap(5, 6),
                    new ButtonGroupMap(6, 6),
                    new ButtonGroupMap(7, 6),
                    new ButtonGroupMap(8, 6),
                    new ButtonGroupMap(9, 1),
                    new ButtonGroupMap(10, 1),
                    new ButtonGroupMap(11, 1),
                    new ButtonGroupMap(12, 1),
                    new ButtonGroupMap(13, 1)),
                51990,
                0,
                null,
                1155);
        }
    }

    #endregion

    #region LMP PRO V2

    public class FennovikLMPPROV2Manager : LedsGenericManager<FennovikDriver>
    {
        /// <summary>
        /// The product number 51991 is repeated as the second GetDevice argument.
        /// </summary>
        public FennovikLMPPROV2Manager() : base(1155, 51991) { }

        public override FennovikDriver GetDriver()
        {
            // Group sizes match the HYPR manager exactly (total 64); only the product number tells
            // the two models apart.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new LedRangeMap(0, 16),
                    new ButtonGroupMap(0, 4),
                    new ButtonGroupMap(1, 4),
                    new ButtonGroupMap(2, 4),
                    new ButtonGroupMap(3, 4),
                    new ButtonGroupMap(4, 4),
                    new ButtonGroupMap(5, 6),
                    new ButtonGroupMap(6, 6),
                    new ButtonGroupMap(7, 6),
                    new ButtonGroupMap(8, 6),
                    new ButtonGroupMap(9, 4),
                    new ButtonGroupMap(10, 4),
                    new ButtonGroupMap(11, 4),
                    new ButtonGroupMap(12, 4),
                    new ButtonGroupMap(13, 4)),
                51991,
                0,
                null,
                1155);
        }
    }

    #endregion

    #region LMP H

    public class FennovikLMPHManager : LedsGenericManager<FennovikDriver>
    {
        /// <summary>
        /// The product number 51987 is repeated as the second GetDevice argument.
        /// </summary>
        public FennovikLMPHManager() : base(1155, 51987) { }

        public override FennovikDriver GetDriver()
        {
            // The only manager here passing 3 as the third GetDevice argument; all others pass 0.
            // Four groups of 6 give a total of 24.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new LedRangeMap(0, 16),
                    new ButtonGroupMap(0, 6),
                    new ButtonGroupMap(1, 6),
                    new ButtonGroupMap(2, 6),
                    new ButtonGroupMap(3, 6)),
                51987,
                3,
                null,
                1155);
        }
    }

    #endregion

    #region GTB PRO

    public class FennovikGTBProManager : LedsGenericManager<FennovikDriver>
    {
        /// <summary>
        /// The product number 51985 is repeated as the second GetDevice argument.
        /// </summary>
        public FennovikGTBProManager() : base(1155, 51985) { }

        public override FennovikDriver GetDriver()
        {
            // Uses an LED range of 20 instead of 16, and its group sizes are not mirrored (group 3
            // takes 6 while group 7 takes 4), summing to 56 over 12 groups.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new LedRangeMap(0, 20),
                    new ButtonGroupMap(0, 4),
                    new ButtonGroupMap(1, 4),
                    new ButtonGroupMap(2, 4),
                    new ButtonGroupMap(3, 6),
                    new ButtonGroupMap(4, 4),
                    new ButtonGroupMap(5, 6),
                    new ButtonGroupMap(6, 6),
                    new ButtonGroupMap(7, 4),
                    new ButtonGroupMap(8, 6),
                    new ButtonGroupMap(9, 4),
                    new ButtonGroupMap(10, 4),
                    new ButtonGroupMap(11, 4)),
                51985,
                0,
                null,
                1155);
        }
    }

    #endregion

    #region Rally

    public class FennovikRallyManager : LedsGenericManager<FennovikDriver>
    {
        /// <summary>
        /// The product number 51986 is repeated as the second GetDevice argument.
        /// </summary>
        public FennovikRallyManager() : base(1155, 51986) { }

        public override FennovikDriver GetDriver()
        {
            // No LedRangeMap is given, only 11 button groups: four of 4, three of 6, four of 4,
            // for a total of 50.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new ButtonGroupMap(0, 4),
                    new ButtonGroupMap(1, 4),
                    new ButtonGroupMap(2, 4),
                    new ButtonGroupMap(3, 4),
                    new ButtonGroupMap(4, 6),
                    new ButtonGroupMap(5, 6),
                    new ButtonGroupMap(6, 6),
                    new ButtonGroupMap(7, 4),
                    new ButtonGroupMap(8, 4),
                    new ButtonGroupMap(9, 4),
                    new ButtonGroupMap(10, 4)),
                51986,
                0,
                null,
                1155);
        }
    }

    #endregion

    #region MCP Button Box

    /// <summary>
    /// Derives from LedsGenericManagerWithSerialNumber, whose RequestedSerialNumber is passed to
    /// GetDevice where the earlier managers pass null.
    /// </summary>
    public class FennovikMCPButtonBoxManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        /// <summary>
        /// The product number 52032 is repeated as the second GetDevice argument.
        /// </summary>
        public FennovikMCPButtonBoxManager() : base(1155, 52032) { }

        public override FennovikDriver GetDriver()
        {
            // Twenty uniform groups of 4, indices 0 to 19, for a total of 80; no LED range.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new ButtonGroupMap(0, 4),
                    new ButtonGroupMap(1, 4),
                    new ButtonGroupMap(2, 4),
                    new ButtonGroupMap(3, 4),
                    new ButtonGroupMap(4, 4),
                    new ButtonGroupMap(5, 4),
                    new ButtonGroupMap(6, 4),
                    new ButtonGroupMap(7, 4),
                    new ButtonGroupMap(8, 4),
                    new ButtonGroupMap(9, 4),
                    new ButtonGroupMap(10, 4),
                    new ButtonGroupMap(11, 4),
                    new ButtonGroupMap(12, 4),
                    new ButtonGroupMap(13, 4),
                    new ButtonGroupMap(14, 4),
                    new ButtonGroupMap(15, 4),
                    new ButtonGroupMap(16, 4),
                    new ButtonGroupMap(17, 4),
                    new ButtonGroupMap(18, 4),
                    new ButtonGroupMap(19, 4)),
                52032,
                0,
                RequestedSerialNumber,
                1155);
        }
    }

    #endregion

    #region MCP Encoder Box

    public class FennovikMCPEncoderBoxManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        /// <summary>
        /// The product number 52033 is repeated as the second GetDevice argument.
        /// </summary>
        public FennovikMCPEncoderBoxManager() : base(1155, 52033) { }

        public override FennovikDriver GetDriver()
        {
            // Three groups of 8, total 24, and no LED range.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new ButtonGroupMap(0, 8),
                    new ButtonGroupMap(1, 8),
                    new ButtonGroupMap(2, 8)),
                52033,
                0,
                RequestedSerialNumber,
                1155);
        }
    }

    #endregion    

    #region LED Brows

    public class FennovikLedBrowsManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        /// <summary>
        /// The product number 51971 is repeated as the second GetDevice argument.
        /// </summary>
        public FennovikLedBrowsManager() : base(1155, 51971) { }

        public override FennovikDriver GetDriver()
        {
            // Maps only a single LedRangeMap(0, 8) and no button groups. The deeper-indented lines
            // after it are still GetDevice arguments, because the PhysicalMapper call closes right
            // after the range.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new LedRangeMap(0, 8)),
                    51971,
                    0,
                    RequestedSerialNumber,
                    1155);
        }
    }
        
    #endregion

    #region MCP Ignition Box

    public class FennovikMCPIgnitionBoxManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        /// <summary>
        /// The product number 52034 is repeated as the second GetDevice argument.
        /// </summary>
        public FennovikMCPIgnitionBoxManager() : base(1155, 52034) { }
        
        public override FennovikDriver GetDriver()
        {
            // Two groups of unequal size, 8 then 4, for a total of 12, with no LED range.
            return (FennovikDriver)FennovikDriver.GetDevice(
                new PhysicalMapper(
                    new ButtonGroupMap(0, 8),
                    new ButtonGroupMap(1, 4)),
                52034,
                0,
                RequestedSerialNumber,
                1155);
        }
    }

    #endregion   
}
