/*
 * Provides one LED manager per device model. Most of them subclass LedsGenericManager and override
 * GetDriver to build a slot mapping, then pass it with fixed numeric arguments to a static
 * GetDevice call on a driver type, casting the result to that type. A mapping is either a
 * PhysicalMapper built from an ordered list of ButtonMap, ButtonGroupMap, LedMap, LedRangeMap and
 * IgnoreMap entries, or a NeutralLedsMapper given only a count. No manager caches its driver, so
 * every GetDriver call repeats the device lookup. One manager tries another manager's driver first
 * and falls back to a second driver type, and a delegate-based class lets subclasses supply driver
 * creation.
 */
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Declares its driver type as the generic argument, so GetDriver must return that exact driver
    /// class rather than an interface.
    /// </summary>
    public class CubeControlsAstraLedsManager : LedsGenericManager<LanleLio.CubeControlsLedsDriverV2>
    {
        /// <summary>
        /// Builds a 31-entry PhysicalMapper: ButtonMap 0 through 9, then 10, 10, 11 and 11, then
        /// LedMap 0 through 14, then ButtonMap 12 and 13. The last two ButtonMaps come after the
        /// LED block, so they take the final two slots, not the slots right after button 11.
        /// </summary>
        public override LanleLio.CubeControlsLedsDriverV2 GetDriver()
        {
            // The explicit cast passes a null result through unchanged and throws
            // InvalidCastException if GetDevice returns an object of another type. Of the trailing
            // arguments, only the first differs from the two sibling managers that use the same
            // driver, which pass the same four remaining values.
            return (LanleLio.CubeControlsLedsDriverV2)LanleLio.CubeControlsLedsDriverV2.GetDevice(new PhysicalMapper(
                new LanleLio.Mapper.ButtonMap(0),
                new LanleLio.Mapper.ButtonMap(1),
                new LanleLio.Mapper.ButtonMap(2),
                new LanleLio.Mapper.ButtonMap(3),
                new LanleLio.Mapper.ButtonMap(4),
                new LanleLio.Mapper.ButtonMap(5),
                new LanleLio.Mapper.ButtonMap(6),
                new LanleLio.Mapper.ButtonMap(7),
                new LanleLio.Mapper.ButtonMap(8),
                new LanleLio.Mapper.ButtonMap(9),
                new LanleLio.Mapper.ButtonMap(10),
                new LanleLio.Mapper.ButtonMap(10),
                new LanleLio.Mapper.ButtonMap(11),
                new LanleLio.Mapper.ButtonMap(11),
                new LanleLio.Mapper.LedMap(0),
                new LanleLio.Mapper.LedMap(1),
                new LanleLio.Mapper.LedMap(2),
                new LanleLio.Mapper.LedMap(3),
                new LanleLio.Mapper.LedMap(4),
                new LanleLio.Mapper.LedMap(5),
                new LanleLio.Mapper.LedMap(6),
                new LanleLio.Mapper.LedMap(7),
                new LanleLio.Mapper.LedMap(8),
                new LanleLio.Mapper.LedMap(9),
                new LanleLio.Mapper.LedMap(10),
                new LanleLio.Mapper.LedMap(11),
                new LanleLio.Mapper.LedMap(12),
                new LanleLio.Mapper.LedMap(13),
                new LanleLio.Mapper.LedMap(14),
                new LanleLio.Mapper.ButtonMap(12),
                new LanleLio.Mapper.ButtonMap(13)
                ), 8208, -1, 4, 51314, -1);
        }
    }


    /// <summary>
    /// Uses the same driver type and the same trailing arguments as the manager above except the
    /// first number, so the two differ only in that value and in their slot layouts.
    /// </summary>
    public class CubeControlsAC190LedsManager : LedsGenericManager<LanleLio.CubeControlsLedsDriverV2>
    {
        /// <summary>
        /// Builds a 44-entry mapping in which several button indexes repeat. For example, 6 and 7
        /// appear as a pair three times in a row, and then again later. LED entries are listed as
        /// 0, 3, 1, 2, so the second LED slot reads index 3. Entries built with ColorOrder.BRG set
        /// that channel order for their slot, while the rest use the constructor's default.
        /// </summary>
        public override LanleLio.CubeControlsLedsDriverV2 GetDriver()
        {
            // The IgnoreMap entries fill slots without binding them to any button or LED index.
            // Five of them sit between ButtonMap(4) and ButtonMap(5), and one ends the list, so
            // removing one shifts every later entry into a different slot.
            return (LanleLio.CubeControlsLedsDriverV2)LanleLio.CubeControlsLedsDriverV2.GetDevice(new PhysicalMapper(
                new LanleLio.Mapper.ButtonMap(0),
                new LanleLio.Mapper.ButtonMap(1),
                new LanleLio.Mapper.ButtonMap(2),
                new LanleLio.Mapper.ButtonMap(3),
                new LanleLio.Mapper.ButtonMap(2),
                new LanleLio.Mapper.ButtonMap(3),
                new LanleLio.Mapper.ButtonMap(8),
                new LanleLio.Mapper.ButtonMap(9),
                new LanleLio.Mapper.ButtonMap(10),
                new LanleLio.Mapper.ButtonMap(11),
                new LanleLio.Mapper.ButtonMap(12),
                new LanleLio.Mapper.ButtonMap(13),
                new LanleLio.Mapper.ButtonMap(6),
                new LanleLio.Mapper.ButtonMap(7),
                new LanleLio.Mapper.ButtonMap(6),
                new LanleLio.Mapper.ButtonMap(7),
                new LanleLio.Mapper.ButtonMap(6),
                new LanleLio.Mapper.ButtonMap(7),
                new LanleLio.Mapper.LedMap(0),
                new LanleLio.Mapper.LedMap(3),
                new LanleLio.Mapper.LedMap(1),
                new LanleLio.Mapper.LedMap(2),
                new LanleLio.Mapper.ButtonMap(6),
                new LanleLio.Mapper.ButtonMap(7),
                new LanleLio.Mapper.ButtonMap(0, LanleLio.Mapper.ColorOrder.BRG),
                new LanleLio.Mapper.ButtonMap(1, LanleLio.Mapper.ColorOrder.BRG),
                new LanleLio.Mapper.ButtonMap(6, LanleLio.Mapper.ColorOrder.BRG),
                new LanleLio.Mapper.ButtonMap(6, LanleLio.Mapper.ColorOrder.BRG),
                new LanleLio.Mapper.ButtonMap(4),
                new LanleLio.Mapper.IgnoreMap(),
                new LanleLio.Mapper.IgnoreMap(),
                new LanleLio.Mapper.IgnoreMap(),
                new LanleLio.Mapper.IgnoreMap(),
                new LanleLio.Mapper.IgnoreMap(),
                new LanleLio.Mapper.ButtonMap(5),
                new LanleLio.Mapper.ButtonMap(7, LanleLio.Mapper.ColorOrder.BRG),
                new LanleLio.Mapper.ButtonMap(7, LanleLio.Mapper.ColorOrder.BRG),
                new LanleLio.Mapper.ButtonMap(8),
                new LanleLio.Mapper.ButtonMap(9),
                new LanleLio.Mapper.ButtonMap(10),
                new LanleLio.Mapper.ButtonMap(11),
                new LanleLio.Mapper.ButtonMap(12),
                new LanleLio.Mapper.ButtonMap(13),
                new LanleLio.Mapper.IgnoreMap()
                ), 8203, -1, 4, 51314, -1);
        }
    }

    /// <summary>
    /// Uses the same driver class as the two managers above, but takes its layout from a shared
    /// helper rather than an inline list.
    /// </summary>
    public class CubeControlsFPROLedsManager : LedsGenericManager<LanleLio.CubeControlsLedsDriverV2>
    {
        /// <summary>
        /// The mapper comes from a helper method, so a change there also reaches any other caller
        /// of that helper.
        /// </summary>
        public override LanleLio.CubeControlsLedsDriverV2 GetDriver()
        {
            // Apart from the first number, the trailing arguments match the two sibling managers
            // that use the same driver.
            return (LanleLio.CubeControlsLedsDriverV2)LanleLio.CubeControlsLedsDriverV2.GetDevice(CubeControlsHelper.GetCSX3FPROMapping(), 8199, -1, 4, 51314, -1);
        }
    }


    /// <summary>
    /// Fixes the driver type to the ILedDriverBase interface, so one subclass can return any driver
    /// implementing it instead of needing its own generic subclass.
    /// </summary>
    public class LedsGenericManagerFactory : LedsGenericManager<LanleLio.Interfaces.ILedDriverBase>
    {
        /// <summary>
        /// Protected, so instances can come only from subclasses, each of which passes in its own
        /// creation delegate.
        /// </summary>
        protected LedsGenericManagerFactory(System.Func<LanleLio.Interfaces.ILedDriverBase> driverFactory)
        {
            // This is the only place the getter-only property can be set, so the delegate cannot
            // be replaced after construction.
            this.DriverFactory = driverFactory
;        }

        /// <summary>
        /// Delegates driver creation entirely to the stored function and adds no casting or
        /// fallback.
        /// </summary>
        public override LanleLio.Interfaces.ILedDriverBase GetDriver()
        {
            // Runs the delegate on every call without caching its result. A null delegate throws
            // NullReferenceException here, not at construction.
            return DriverFactory();
        }

        /// <summary>
        /// Public, so callers can read the creation function, but it has no setter.
        /// </summary>
        public  System.Func<LanleLio.Interfaces.ILedDriverBase> DriverFactory { get; }
    }

    /// <summary>
    /// Uses a NeutralLedsMapper sized only by a count, with no per-slot button or LED list.
    /// </summary>
    public class RacingFuelAcademyBrakeLightManager : LedsGenericManager<LanleLio.RacingFuelBrakeLightDriver>
    {
        public override LanleLio.RacingFuelBrakeLightDriver GetDriver()
        {
            // GetDevice takes just the mapper and one number here, unlike the six-argument form
            // the managers above use.
            return (LanleLio.RacingFuelBrakeLightDriver)LanleLio.RacingFuelBrakeLightDriver.GetDevice(
                new LanleLio.Mapper.NeutralLedsMapper(20), 41962);
        }
    }

    /// <summary>
    /// Same pattern as the manager above with an equal LED count, but a different driver class and
    /// a different number.
    /// </summary>
    public class RacingFuelAcademyButtonBoxManager : LedsGenericManager<LanleLio.RacingFuelAcademyButtonBoxDriver>
    {
        public override LanleLio.RacingFuelAcademyButtonBoxDriver GetDriver()
        {
            // The count and the number sit together here, so a different device with this driver
            // needs its own manager.
            return (LanleLio.RacingFuelAcademyButtonBoxDriver)LanleLio.RacingFuelAcademyButtonBoxDriver.GetDevice(
                new LanleLio.Mapper.NeutralLedsMapper(20), 41998);
        }
    }


    /// <summary>
    /// Same neutral-mapper pattern with a smaller count of 16.
    /// </summary>
    public class RacingFuelAcademyGTWheelManager : LedsGenericManager<LanleLio.RacingFuelAcademyGTWheelDriver>
    {
        public override LanleLio.RacingFuelAcademyGTWheelDriver GetDriver()
        {
            return (LanleLio.RacingFuelAcademyGTWheelDriver)LanleLio.RacingFuelAcademyGTWheelDriver.GetDevice(
                new LanleLio.Mapper.NeutralLedsMapper(16), 41822);
        }
    }

    /// <summary>
    /// Same neutral-mapper pattern with a count of 12 and its own driver class.
    /// </summary>
    public class RacingFuelAcademyGTEVOWheelManager : LedsGenericManager<LanleLio.RacingFuelGTEVODriver>
    {
        public override LanleLio.RacingFuelGTEVODriver GetDriver()
        {
            return (LanleLio.RacingFuelGTEVODriver)LanleLio.RacingFuelGTEVODriver.GetDevice(
                new LanleLio.Mapper.NeutralLedsMapper(12), 42176);
        }
    }

    /// <summary>
    /// Builds a PhysicalMapper whose ButtonGroupMap entries pair an index with a second value,
    /// together with one LedRangeMap.
    /// </summary>
    public class SimagicGTNeoManager : LedsGenericManager<LanleLio.SimagicGTNeoDriver>
    {
        /// <summary>
        /// Overrides the base refresh delay with 2 seconds. The four other grouped-mapper managers
        /// below use the same value.
        /// </summary>
        public override int ForceRefreshDelaySeconds { get { return 2; } }

        /// <summary>
        /// Group indexes 10 through 13 take 12 as their second value, while all others take 1. The
        /// LedRangeMap(0, 15) entry sits between group 13 and group 14, not at either end.
        /// </summary>
        public override LanleLio.SimagicGTNeoDriver GetDriver()
        {
            // Unlike the grouped managers below, this call passes only the mapper and one number.
            // The wrapper manager depends on that shape to try it first.
            return (LanleLio.SimagicGTNeoDriver)LanleLio.SimagicGTNeoDriver.GetDevice(new PhysicalMapper(
                new LanleLio.Mapper.ButtonGroupMap(0, 1),
                new LanleLio.Mapper.ButtonGroupMap(1, 1),
                new LanleLio.Mapper.ButtonGroupMap(2, 1),
                new LanleLio.Mapper.ButtonGroupMap(3, 1),
                new LanleLio.Mapper.ButtonGroupMap(4, 1),
                new LanleLio.Mapper.ButtonGroupMap(5, 1),
                new LanleLio.Mapper.ButtonGroupMap(6, 1),
                new LanleLio.Mapper.ButtonGroupMap(7, 1),
                new LanleLio.Mapper.ButtonGroupMap(8, 1),
                new LanleLio.Mapper.ButtonGroupMap(9, 1),
                new LanleLio.Mapper.ButtonGroupMap(10, 12),
                new LanleLio.Mapper.ButtonGroupMap(11, 12),
                new LanleLio.Mapper.ButtonGroupMap(12, 12),
                new LanleLio.Mapper.ButtonGroupMap(13, 12),
                new LanleLio.Mapper.LedRangeMap(0, 15),
                new LanleLio.Mapper.ButtonGroupMap(14, 1),
                new LanleLio.Mapper.ButtonGroupMap(15, 1),
                new LanleLio.Mapper.ButtonGroupMap(16, 1),
                new LanleLio.Mapper.ButtonGroupMap(17, 1)
                ), 2053);
        }
    }


    /// <summary>
    /// Returns the ILedButtonsDriver interface, so either of two driver classes can be handed back.
    /// </summary>
    public class SimagicGTNeoManagerNew : LedsGenericManager<LanleLio.Interfaces.ILedButtonsDriver>
    {
        /// <summary>
        /// Keeps the same 2-second refresh delay as the manager it wraps, so the delay does not
        /// change whichever driver ends up returned.
        /// </summary>
        public override int ForceRefreshDelaySeconds { get { return 2; } }

        /// <summary>
        /// Holds its own instance of the single-number manager above and creates it with this
        /// object, so the two never share an instance.
        /// </summary>
        SimagicGTNeoManager SimagicGTNeoManagerLegacy = new SimagicGTNeoManager();

        /// <summary>
        /// Tries the older driver path first and uses the wheel driver only when that path returns
        /// null. When both would find a device, the older driver always wins.
        /// </summary>
        public override LanleLio.Interfaces.ILedButtonsDriver GetDriver()
        {
            // The result is held in a local variable so that the lookup runs only once per call
            // before the null check.
            var legacyDriver = SimagicGTNeoManagerLegacy?.GetDriver();
            // The fallback mapper repeats the legacy layout entry for entry, so both paths address
            // the same slots. Only the GetDevice arguments differ: the number, a second number, a
            // four-element array given as 22, 10, 34, 46, and a trailing 0.
            return legacyDriver ?? LanleLio.SimagicWheelDriver.GetDevice(new PhysicalMapper(
                new LanleLio.Mapper.ButtonGroupMap(0, 1),
                new LanleLio.Mapper.ButtonGroupMap(1, 1),
                new LanleLio.Mapper.ButtonGroupMap(2, 1),
                new LanleLio.Mapper.ButtonGroupMap(3, 1),
                new LanleLio.Mapper.ButtonGroupMap(4, 1),
                new LanleLio.Mapper.ButtonGroupMap(5, 1),
                new LanleLio.Mapper.ButtonGroupMap(6, 1),
                new LanleLio.Mapper.ButtonGroupMap(7, 1),
                new LanleLio.Mapper.ButtonGroupMap(8, 1),
                new LanleLio.Mapper.ButtonGroupMap(9, 1),
                new LanleLio.Mapper.ButtonGroupMap(10, 12),
                new LanleLio.Mapper.ButtonGroupMap(11, 12),
                new LanleLio.Mapper.ButtonGroupMap(12, 12),
                new LanleLio.Mapper.ButtonGroupMap(13, 12),
                new LanleLio.Mapper.LedRangeMap(0, 15),
                new LanleLio.Mapper.ButtonGroupMap(14, 1),
                new LanleLio.Mapper.ButtonGroupMap(15, 1),
                new LanleLio.Mapper.ButtonGroupMap(16, 1),
                new LanleLio.Mapper.ButtonGroupMap(17, 1)
                ), 2053, 73, new int[] { 22 , 10, 34, 46}, 0);
        }
    }

    /// <summary>
    /// A 30-entry grouped layout with no LedRangeMap. Groups 16 through 19 take 12 as the second
    /// value, and every other group takes 1.
    /// </summary>
    public class SimagicZeusFormulaSteeringWheelManager : LedsGenericManager<LanleLio.SimagicWheelDriver>
    {
        /// <summary>
        /// Same 2-second refresh delay as the other grouped-mapper managers.
        /// </summary>
        public override int ForceRefreshDelaySeconds { get { return 2; } }

        public override LanleLio.SimagicWheelDriver GetDriver()
        {
            // The int array here holds four ascending values. Its length matches the four groups
            // that take 12, the same match as in the wrapper manager above.
            return (LanleLio.SimagicWheelDriver)LanleLio.SimagicWheelDriver.GetDevice(new PhysicalMapper(
                new LanleLio.Mapper.ButtonGroupMap(0, 1),
                new LanleLio.Mapper.ButtonGroupMap(1, 1),
                new LanleLio.Mapper.ButtonGroupMap(2, 1),
                new LanleLio.Mapper.ButtonGroupMap(3, 1),
                new LanleLio.Mapper.ButtonGroupMap(4, 1),
                new LanleLio.Mapper.ButtonGroupMap(5, 1),
                new LanleLio.Mapper.ButtonGroupMap(6, 1),
                new LanleLio.Mapper.ButtonGroupMap(7, 1),
                new LanleLio.Mapper.ButtonGroupMap(8, 1),
                new LanleLio.Mapper.ButtonGroupMap(9, 1),
                new LanleLio.Mapper.ButtonGroupMap(10, 1),
                new LanleLio.Mapper.ButtonGroupMap(11, 1),
                new LanleLio.Mapper.ButtonGroupMap(12, 1),
                new LanleLio.Mapper.ButtonGroupMap(13, 1),
                new LanleLio.Mapper.ButtonGroupMap(14, 1),
                new LanleLio.Mapper.ButtonGroupMap(15, 1),
                new LanleLio.Mapper.ButtonGroupMap(16, 12),
                new LanleLio.Mapper.ButtonGroupMap(17, 12),
                new LanleLio.Mapper.ButtonGroupMap(18, 12),
                new LanleLio.Mapper.ButtonGroupMap(19, 12),
                new LanleLio.Mapper.ButtonGroupMap(20, 1),
                new LanleLio.Mapper.ButtonGroupMap(21, 1),
                new LanleLio.Mapper.ButtonGroupMap(22, 1),
                new LanleLio.Mapper.ButtonGroupMap(23, 1),
                new LanleLio.Mapper.ButtonGroupMap(24, 1),
                new LanleLio.Mapper.ButtonGroupMap(25, 1),
                new LanleLio.Mapper.ButtonGroupMap(26, 1),
                new LanleLio.Mapper.ButtonGroupMap(27, 1),
                new LanleLio.Mapper.ButtonGroupMap(28, 1),
                new LanleLio.Mapper.ButtonGroupMap(29, 1)
                ), 2052, 70, new int[] { 16, 28, 40, 52}, 0);
        }
    }

    /// <summary>
    /// A shorter grouped layout: groups 0 through 9 take 1, groups 10 through 12 take 12, and then
    /// come one LED range and groups 13 through 15.
    /// </summary>
    public class SimagicZeusGTSteeringWheelManager : LedsGenericManager<LanleLio.SimagicWheelDriver>
    {
        /// <summary>
        /// Same 2-second refresh delay as the other grouped-mapper managers.
        /// </summary>
        public override int ForceRefreshDelaySeconds { get { return 2; } }

        public override LanleLio.SimagicWheelDriver GetDriver()
        {
            // Passes a three-element array, one value for each of the three groups that take 12.
            return (LanleLio.SimagicWheelDriver)LanleLio.SimagicWheelDriver.GetDevice(new PhysicalMapper(
                new LanleLio.Mapper.ButtonGroupMap(0, 1),
                new LanleLio.Mapper.ButtonGroupMap(1, 1),
                new LanleLio.Mapper.ButtonGroupMap(2, 1),
                new LanleLio.Mapper.ButtonGroupMap(3, 1),
                new LanleLio.Mapper.ButtonGroupMap(4, 1),
                new LanleLio.Mapper.ButtonGroupMap(5, 1),
                new LanleLio.Mapper.ButtonGroupMap(6, 1),
                new LanleLio.Mapper.ButtonGroupMap(7, 1),
                new LanleLio.Mapper.ButtonGroupMap(8, 1),
                new LanleLio.Mapper.ButtonGroupMap(9, 1),
                new LanleLio.Mapper.ButtonGroupMap(10, 12),
                new LanleLio.Mapper.ButtonGroupMap(11, 12),
                new LanleLio.Mapper.ButtonGroupMap(12, 12),
                new LanleLio.Mapper.LedRangeMap(0, 15),
                new LanleLio.Mapper.ButtonGroupMap(13, 1),
                new LanleLio.Mapper.ButtonGroupMap(14, 1),
                new LanleLio.Mapper.ButtonGroupMap(15, 1)
                ), 2054, 61, new int[] { 10, 22, 34 }, 0);
        }
    }


    /// <summary>
    /// Ends with two plain ButtonMap entries rather than grouped ones after the LED range, so those
    /// last slots carry no second value.
    /// </summary>
    public class SimagicZeusSportSteeringWheelManager : LedsGenericManager<LanleLio.SimagicWheelDriver>
    {
        /// <summary>
        /// Same 2-second refresh delay as the other grouped-mapper managers.
        /// </summary>
        public override int ForceRefreshDelaySeconds { get { return 2; } }

        public override LanleLio.SimagicWheelDriver GetDriver()
        {
            // Passes a two-element array, matching the two groups that take 12.
            return (LanleLio.SimagicWheelDriver)LanleLio.SimagicWheelDriver.GetDevice(new PhysicalMapper(
                new LanleLio.Mapper.ButtonGroupMap(0, 1),
                new LanleLio.Mapper.ButtonGroupMap(1, 1),
                new LanleLio.Mapper.ButtonGroupMap(2, 1),
                new LanleLio.Mapper.ButtonGroupMap(3, 1),
                new LanleLio.Mapper.ButtonGroupMap(4, 1),
                new LanleLio.Mapper.ButtonGroupMap(5, 1),
                new LanleLio.Mapper.ButtonGroupMap(6, 1),
                new LanleLio.Mapper.ButtonGroupMap(7, 1),
                new LanleLio.Mapper.ButtonGroupMap(8, 12),
                new LanleLio.Mapper.ButtonGroupMap(9, 12),
                new LanleLio.Mapper.LedRangeMap(0, 15),
                new LanleLio.Mapper.ButtonMap(10),
                new LanleLio.Mapper.ButtonMap(11)
                ), 2055, 47, new int[] { 8, 20 }, 0);
        }
    }

    /// <summary>
    /// Uses a LedRangeMap(0, 9) that sits after group 7, with groups 9 and 8 listed in that order,
    /// so the slot after the LED range reads group 9.
    /// </summary>
    public class SimagicMark300Manager : LedsGenericManager<LanleLio.SimagicWheelDriver>
    {
        /// <summary>
        /// Same 2-second refresh delay as the other grouped-mapper managers.
        /// </summary>
        public override int ForceRefreshDelaySeconds { get { return 2; } }

        public override LanleLio.SimagicWheelDriver GetDriver()
        {
            // The array lists 29 before 17. Keep that order together with the swapped 9 and 8
            // group entries if the layout is edited.
            return (LanleLio.SimagicWheelDriver)LanleLio.SimagicWheelDriver.GetDevice(new PhysicalMapper(
                new LanleLio.Mapper.ButtonGroupMap(0, 1),
                new LanleLio.Mapper.ButtonGroupMap(1, 1),
                new LanleLio.Mapper.ButtonGroupMap(2, 1),
                new LanleLio.Mapper.ButtonGroupMap(3, 1),
                new LanleLio.Mapper.ButtonGroupMap(4, 1),
                new LanleLio.Mapper.ButtonGroupMap(5, 1),
                new LanleLio.Mapper.ButtonGroupMap(6, 1),
                new LanleLio.Mapper.ButtonGroupMap(7, 1),
                new LanleLio.Mapper.LedRangeMap(0, 9),
                new LanleLio.Mapper.ButtonGroupMap(9, 12),
                new LanleLio.Mapper.ButtonGroupMap(8, 12),
                new LanleLio.Mapper.ButtonGroupMap(10, 1),
                new LanleLio.Mapper.ButtonGroupMap(11, 1)
                ), 2056, 41, new int[] { 29, 17 }, 0);
        }
    }


    /// <summary>
    /// Uses a neutral mapper with 22 slots and no per-slot layout.
    /// </summary>
    public class SimCoreUD68Manager : LedsGenericManager<LanleLio.SimCoreUD68Driver>
    {
        public override LanleLio.SimCoreUD68Driver GetDriver()
        {
            // Two other managers below reuse this driver class, changing only the count and the
            // number.
            return (LanleLio.SimCoreUD68Driver)LanleLio.SimCoreUD68Driver.GetDevice(
                new LanleLio.Mapper.NeutralLedsMapper(22), 600);
        }
    }

    /// <summary>
    /// Reuses the driver class above with 26 slots and its own number.
    /// </summary>
    public class SimCoreUD2SManager : LedsGenericManager<LanleLio.SimCoreUD68Driver>
    {
        public override LanleLio.SimCoreUD68Driver GetDriver()
        {
            return (LanleLio.SimCoreUD68Driver)LanleLio.SimCoreUD68Driver.GetDevice(
                new LanleLio.Mapper.NeutralLedsMapper(26), 800);
        }
    }
    /// <summary>
    /// Reuses the same driver class with 23 slots and another number.
    /// </summary>
    public class SimCoreDS5SManager : LedsGenericManager<LanleLio.SimCoreUD68Driver>
    {
        public override LanleLio.SimCoreUD68Driver GetDriver()
        {
            return (LanleLio.SimCoreUD68Driver)LanleLio.SimCoreUD68Driver.GetDevice(
                new LanleLio.Mapper.NeutralLedsMapper(23), 900);
        }
    }
    /// <summary>
    /// The only manager here that pairs this driver with a PhysicalMapper, not a neutral one.
    /// </summary>
    public class SimCoreSTD98Manager : LedsGenericManager<LanleLio.SimCoreSTD98Driver>
    {
        public override LanleLio.SimCoreSTD98Driver GetDriver()
        {
            // One LedRangeMap(0, 8) comes first, followed by ButtonMap entries in descending order
            // 7 down to 0. The first button slot therefore reads index 7 and the last reads index
            // 0.
            return (LanleLio.SimCoreSTD98Driver)LanleLio.SimCoreSTD98Driver.GetDevice(
                new PhysicalMapper(
                new LanleLio.Mapper.LedRangeMap(0, 8),
                new LanleLio.Mapper.ButtonMap(7),
                new LanleLio.Mapper.ButtonMap(6),
                new LanleLio.Mapper.ButtonMap(5),
                new LanleLio.Mapper.ButtonMap(4),
                new LanleLio.Mapper.ButtonMap(3),
                new LanleLio.Mapper.ButtonMap(2),
                new LanleLio.Mapper.ButtonMap(1),
                new LanleLio.Mapper.ButtonMap(0)), 300);
        }
    }
}
