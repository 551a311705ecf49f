/*
 * Presents a HidDevice that answers only its identity: vendor and product ID 1 and serial number
 * "123", while every other member throws NotImplementedException. TryOpenWrapper checks for this
 * type and returns a MockLoggingHIDStreamWrapper instead of trying to open it.
 */
using HidSharp;
using System;

namespace LanleLio.FakeHid
{
    public class FakeHidDevice : HidDevice
    {
        public override int ProductID
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Any caller that reads the release number, device path, manufacturer or product name, for
        /// example to describe or log the device, gets NotImplementedException.
        /// </summary>
        public override int ReleaseNumberBcd
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public override int VendorID
        {
            get
            {
                return 1;
            }
        }

        public override string DevicePath
        {
            get
            {
                throw new NotImplementedException();
            }
        }
        public override string GetFileSystemName()
        {
            throw new NotImplementedException();
        }

        public override string GetManufacturer(GetStringFlags flags)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The report-length queries throw, so buffers cannot be sized from this device.
        /// </summary>
        public override int GetMaxFeatureReportLength()
        {
            throw new NotImplementedException();
        }

        public override int GetMaxInputReportLength()
        {
            throw new NotImplementedException();
        }

        public override int GetMaxOutputReportLength()
        {
            throw new NotImplementedException();
        }

        public override string GetProductName(GetStringFlags flags)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The serial is a constant, so code that tells devices apart by serial number sees all
        /// instances as one device.
        /// </summary>
        public override string GetSerialNumber(GetStringFlags flags)
        {
            return "123";
        }

        /// <summary>
        /// Opening this device through HidSharp always throws, so tests need a stream built
        /// directly, such as MockLoggingHIDStreamWrapper.
        /// </summary>
        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            throw new NotImplementedException();
        }
    }
}
