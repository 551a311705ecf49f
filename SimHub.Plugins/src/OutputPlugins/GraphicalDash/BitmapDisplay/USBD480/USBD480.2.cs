/*
 * Manages the USBD480NX display through the remote display manager base and defines its settings
 * family. The manager adds the LED count and revision ids to the connection request and polls
 * touch. It writes each 4-byte-per-pixel frame into shared content, passing the frame through
 * Rotate180ARGB when flipDisplay is set. USBD480NXSettings creates that manager with
 * UseExternalProcess set, and its subclasses vary touch support and whether the LED count is
 * fixed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using SimHub.BitmapDisplay.USBD480NX;
using SimHub.Plugins.Devices.UI;
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
    public class RemoteUSBD480NXManager : RemoteDisplayManagerBase<USBD480NXService, USBD480NXSettings, WrapperNX.DisplayInfoNX>
    {
        [DllImport("SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate180ARGB", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Rotate180ARGB(IntPtr sourcePointer, int sourceWidth, int sourceHeight, IntPtr target);

        public RemoteUSBD480NXManager(USBD480NXSettings settings) : base(480, 272, "USBD480NX", settings, 300, 60)
        {
        }

        /// <summary>
        /// Sent with the connection request: the LED count and requested revisions from these
        /// settings, plus the list from DevicesDetector.KnownNXRevisions.
        /// </summary>
        public override Dictionary<string, object> GetExtraConnectionRequestParameters()
        {
            return new Dictionary<string, object>
            {
                { "LEDsCount", (Settings as USBD480NXSettings).HardwareLEDs },
                { "RequestedRevisions", (Settings as USBD480NXSettings).RevisionIds },
                { "KnownRevisions", DevicesDetector.KnownNXRevisions() }
            };
        }

        protected override bool PollTouch => true;

        public override int GetBufferSize(WrapperNX.DisplayInfoNX displayinfo)
        {
            // A 480 x 272 screen has 130,560 pixels, so it needs 522,240 bytes.
            return (int)(displayinfo.Width * displayinfo.Height) * 4;
        }

        protected override Size GetCurrentSize(WrapperNX.DisplayInfoNX displayinfo)
        {
            return new Size((int)displayinfo.Width, (int)displayinfo.Height);
        }

        protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
        {
            fixed (byte* value = bmp)
            {
                // Both branches call Draw inside the fixed block. The flip branch passes
                // GetMMFPointer to Rotate180ARGB as the target instead of calling SetMMFContent.
                if (!flipDisplay)
                {
                    SetMMFContent((IntPtr)value, width * height * 4);
                    Draw();
                }
                else
                {
                    Rotate180ARGB((IntPtr)value, width, height, GetMMFPointer());
                    Draw();
                }
            }
        }
    }
    public class USBD480NXSettings : BitmapDisplaySettings<USBD480NXSettings>
    {
        private List<int> tfi = new List<int>();

        [Newtonsoft.Json.JsonIgnore]
        public override bool IsLedsSupported => false;

        [Newtonsoft.Json.JsonIgnore]
        public override bool CanAttachToASpecificId => true;

        [Newtonsoft.Json.JsonIgnore]
        public override bool RequireDriver => true;

        [Newtonsoft.Json.JsonIgnore]
        public List<int> RevisionIds
        {
            get
            {
                return tfi;
            }
            set
            {
                // object.Equals on lists compares references, so adding items to the current list
                // raises no notification; only assigning a different list does.
                if (!object.Equals(tfi, value))
                {
                    tfi = value;
                    // SubFamilyId is derived from RevisionIds, so its change is announced as well.
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubFamilyId)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(RevisionIds)));
                }
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override string SubFamilyId => RevisionIds?.FirstOrDefault().ToString();

        public USBD480NXSettings()
            : base(null)
        {
        }

        public override BitmapDisplayBase CreateManagerInstance()
        {
            // Each call builds a new manager with UseExternalProcess set.
            return new RemoteUSBD480NXManager(this)
            {
                UseExternalProcess = true
            };
        }
    }
    public class USBD480NXSettingsNoTouch : USBD480NXSettings
    {
        public override bool SupportsTouch => false;
    }
    public class LedsUSBD480NXSettings : USBD480NXSettings
    {
        public override bool HasHardwareLEDs => true;

        public LedsUSBD480NXSettings()
        {
            // Defaults to 120 LEDs. Unlike the frozen variants, this class does not override
            // HardwareLEDsConfigurable.
            HardwareLEDs = 120;
        }
    }
    public class FrozenLEDsUSBD480NXSettings : USBD480NXSettings
    {
        public override bool HardwareLEDsConfigurable => false;

        public override bool HasHardwareLEDs => true;

        /// <summary>
        /// The caller fixes the LED count, and HardwareLEDsConfigurable returns false.
        /// </summary>
        public FrozenLEDsUSBD480NXSettings(int hardwareLEds)
        {
            HardwareLEDs = hardwareLEds;
        }
    }
    public class FrozenLEDsUSBD480NXSettingsNoTouch : FrozenLEDsUSBD480NXSettings
    {
        public override bool SupportsTouch => false;

        public FrozenLEDsUSBD480NXSettingsNoTouch(int hardwareLEds)
            : base(hardwareLEds)
        {
        }
    }
}
