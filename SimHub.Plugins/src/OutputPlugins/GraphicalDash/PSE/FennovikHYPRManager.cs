/*
 * Defines one manager per Fennovik device, each passing vendor 1155 and its own product number to
 * the base constructor. Each GetDriver override builds a PhysicalMapper of LED ranges and numbered
 * button groups. It then calls FennovikDriver.GetDevice with that product number again, three
 * numeric settings, the inherited RequestedSerialNumber and vendor 1155, and casts the result. The
 * product number is written twice per class and nothing ties the two together, so changing one
 * leaves the other as it was. Most managers pass the settings 1, 4, 0; the LMPH and LED brows
 * managers differ.
 */
using LanleLio;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Vendor 1155 is shared by every Fennovik manager, so each class is told apart only by its
    /// product number.
    /// </summary>
    public class FennovikHYPRManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikHYPRManager() : base(1155, 51984)
        {
        }

        /// <summary>
        /// The layout is 16 LEDs, then groups 0-4 and 9-13 of 4 elements and groups 5-8 of 6
        /// elements. That gives 10 × 4 + 4 × 6 = 64 button elements. The explicit cast throws
        /// InvalidCastException if GetDevice returns a non-null object of another type.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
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
                    new ButtonGroupMap(13, 4)
                ),
            51984, 1, 4, 0, RequestedSerialNumber, 1155);
    }

    /// <summary>
    /// This is the FennovikHYPRManager layout with one element in each of groups 0-4 and 9-13,
    /// giving 5 + 24 + 5 = 34 button elements.
    /// </summary>
    public class FennovikHYPRProManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikHYPRProManager() : base(1155, 51990)
        {
        }

        /// <summary>
        /// Only the group sizes change from the HYPR layout. The 16 LEDs, the group numbering 0-13
        /// and the settings 1, 4, 0 stay the same, and 51990 matches the constructor.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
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
                    new ButtonGroupMap(13, 1)
                ),
            51990, 1, 4, 0, RequestedSerialNumber, 1155);
    }

    /// <summary>
    /// The mapping and trailing arguments are identical to FennovikHYPRManager; only product 51991
    /// differs.
    /// </summary>
    public class FennovikLMPPROV2Manager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikLMPPROV2Manager() : base(1155, 51991)
        {
        }

        /// <summary>
        /// The mapping is written out again rather than shared with FennovikHYPRManager. A later
        /// change to one of the two layouts is therefore not carried over to the other.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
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
                    new ButtonGroupMap(13, 4)
                ),
            51991, 1, 4, 0, RequestedSerialNumber, 1155);
    }

    /// <summary>
    /// This is the smallest layout among the Fennovik managers that have both LEDs and buttons: 16
    /// + 24 = 40 mapped elements.
    /// </summary>
    public class FennovikLMPHManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikLMPHManager() : base(1155, 51987)
        {
        }

        /// <summary>
        /// Four 6-element groups (24 elements) follow the 16 LEDs. The fourth numeric argument is 3
        /// here, where every other Fennovik manager passes 0.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
            new PhysicalMapper(
                new LedRangeMap(0, 16),
                new ButtonGroupMap(0, 6),
                new ButtonGroupMap(1, 6),
                new ButtonGroupMap(2, 6),
                new ButtonGroupMap(3, 6)
            ),
            51987,
            1,
            4,
            3,
            RequestedSerialNumber,
            1155);
    }
    
    public class FennovikGTBProManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikGTBProManager() : base(1155, 51985)
        {
        }

        /// <summary>
        /// This is the only Fennovik layout with more than 16 LEDs. Its twelve groups 0-11 mix
        /// sizes: groups 3, 5, 6 and 8 have 6 elements and the rest have 4, for 4 × 6 + 8 × 4 = 56
        /// button elements.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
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
                new ButtonGroupMap(11, 4)
                ),
            51985,
            1,
            4,
            0,
            RequestedSerialNumber,
            1155);
    }

    public class FennovikRallyManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikRallyManager() : base(1155, 51986)
        {
        }

        /// <summary>
        /// The mapper has no LED range, only eleven groups 0-10. Groups 4-6 have 6 elements and the
        /// others 4, for 3 × 6 + 8 × 4 = 50 elements.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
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
                new ButtonGroupMap(10, 4)
            ),
            51986,
            1,
            4,
            0,
            RequestedSerialNumber,
            1155);
    }

    public class FennovikMCPButtonBoxManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikMCPButtonBoxManager() : base(1155, 52032)
        {
        }

        /// <summary>
        /// Twenty groups 0-19 of 4 elements each give 80 elements, with no LED range.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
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
              new ButtonGroupMap(19, 4)
            ),
            52032,
            1,
            4,
            0,
            RequestedSerialNumber,
            1155);
    }

    public class FennovikMCPEncoderBoxManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikMCPEncoderBoxManager() : base(1155, 52033)
        {
        }

        /// <summary>
        /// Three groups of 8 give 24 elements, with no LED range.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
            new PhysicalMapper(

              new ButtonGroupMap(0, 8),
              new ButtonGroupMap(1, 8),
              new ButtonGroupMap(2, 8)
            ),
            52033,
            1,
            4,
            0,
            RequestedSerialNumber,
            1155);
    }

    /// <summary>
    /// This is the only Fennovik mapper that holds LEDs alone, and it uses the lowest product
    /// number of these managers.
    /// </summary>
    public class FennovikLedBrowsManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikLedBrowsManager() : base(1155, 51971)
        {
        }

        /// <summary>
        /// This device has 8 LEDs and no button groups. The numeric arguments are 255 and 1, where
        /// the other Fennovik managers pass 1 and 4.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
            new PhysicalMapper(

              new LedRangeMap(0, 8)
            ),
            51971,
            255,
            1,
            0,
            RequestedSerialNumber,
            1155);
    }

    public class FennovikMCPIgnitionBoxManager : LedsGenericManagerWithSerialNumber<FennovikDriver>
    {
        public FennovikMCPIgnitionBoxManager() : base(1155, 52034)
        {
        }

        /// <summary>
        /// One 8-element group and one 4-element group give 12 elements and no LEDs. The settings
        /// are the usual 1, 4, 0.
        /// </summary>
        public override FennovikDriver GetDriver() => (FennovikDriver)FennovikDriver.GetDevice(
            new PhysicalMapper(

              new ButtonGroupMap(0, 8),
              new ButtonGroupMap(1, 4)
            ),
            52034,
            1,
            4,
            0,
            RequestedSerialNumber,
            1155);
    }
}
