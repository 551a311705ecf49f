/*
 * Builds LED drivers for serial-port AlnoNor devices and lets a caller pick one unit by serial
 * number; a separate HID class does the same through a serial-number manager base. The abstract
 * class passes its Request, snMinimumVersion, Mapper and stored serial number to
 * AlnoNorUniversal.GetDevice. It lists candidates from SerialNumbersStore using that same Request,
 * so subclasses only supply the request and the version. SetRequestedSerialNumber has to run
 * before GetDriver for the choice to apply.
 */
using System.Collections.Generic;
using LanleLio;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Base for serial-port AlnoNor devices that can be chosen by serial number. Subclasses supply
    /// the port request and the minimum version needed for serial support.
    /// </summary>
    public abstract class AlnoNorUniversalWithSN : LedsGenericManager<AlnoNorUniversal>, ISerialNumberManager
    {
        /// <summary>
        /// Stays null until SetRequestedSerialNumber is called; GetDriver passes whatever value is
        /// stored at the moment it runs.
        /// </summary>
        public string RequestedSerialNumber { get; private set; }
        protected virtual IPhysicalMapper Mapper => new NeutralLedsMapper();

        protected abstract SerialPortRequest Request { get; }
        protected abstract double snMinimumVersion { get; }

        public override AlnoNorUniversal GetDriver()
        {
            return AlnoNorUniversal.GetDevice(Mapper, snMinimumVersion, RequestedSerialNumber, Request);
        }

        public IEnumerable<string> GetKnownSerialNumbers()
        {
            return SerialNumbersStore.GetKnownSerialNumbers(Request);
        }

        public void SetRequestedSerialNumber(string sn)
        {
            RequestedSerialNumber = sn;
        }
    }

    public class GridByAlnonorDDU10 : AlnoNorUniversalWithSN
    {
        protected override SerialPortRequest Request => new SerialPortRequest(1240, 0xE761); //59233
        protected override double snMinimumVersion => 1.01;
    }

    public class GridByAlnonorDDU5 : AlnoNorUniversalWithSN
    {
        protected override SerialPortRequest Request => new SerialPortRequest(1240, 0xE677); //58999
        protected override double snMinimumVersion => 1.01;
    }

    public class GridByAlnonorDDU5_HID : LedsGenericManagerWithSerialNumber<AlnoNorUniversalHID>
    {
        public GridByAlnonorDDU5_HID() : base(1240, 0xE547) //58695
        {

        }

        public override AlnoNorUniversalHID GetDriver()
        {
            // Uses the same pid as the base constructor call, and the mapper exposes LEDs 0-19 and
            // encoders 0-17.
            return (AlnoNorUniversalHID)AlnoNorUniversalHID.GetDevice(pid: 0xE547, requestedSerialNumber: RequestedSerialNumber, controllerPID: null, mapper: new PhysicalMapper(
                  new LedRangeMap(0, 20), // AlnoNor DDU5: 20 leds, no offsets
                  new EncodersRangeMap(0, 18) // AlnoNor DDU5: 18 rotaries
              ));
        }
    }
}
