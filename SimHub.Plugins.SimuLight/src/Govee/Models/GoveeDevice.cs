/*
 * Holds the state the driver tracks for each discovered light, plus the request payloads it sends.
 * GoveeDevice is filled and updated by the driver's scan thread and command methods, mostly
 * through internal setters, and passes SetColors and Dispose back to its driver. PtRequest frames
 * raw bytes into the Base64 pt field. The other classes mirror the JSON of scan replies, status
 * replies and requests.
 */
using Govee.Descriptions;
using SimHub.Plugins.SimuLight.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Govee.Models
{
    public class GoveeDevice : IPowerOffAtExit, IDisposable
    {
        /// <summary>
        /// Last colours sent. It is cleared on release or loss, so the next SetColors call sends at
        /// once.
        /// </summary>
        public List<Color> LastColors { get; internal set; } = new List<Color>();
        public bool PowerOffAtExit { get; set; } = true;

        public GoveeDevice(GoveeDriver driver)
        {
            Driver = driver;
        }
        public DeviceSignature DeviceSignature { get; set; }
        public bool IsOn { get; internal set; }
        public int Brightness { get; internal set; }
        public SupportedSku DeviceDescription { get; internal set; }
        public bool IsRazering { get; internal set; }
        public bool IsGroupControling { get; internal set; }
        public int? DiscoveryBrightness { get; internal set; }
        public bool? DiscoveryIsOn { get; internal set; }
        /// <summary>
        /// Set as soon as any state-changing command is sent. It decides whether ReleaseDevice
        /// restores anything.
        /// </summary>
        public bool Affected { get; internal set; }

        /// <summary>
        /// Taken from the catalogue, or 10 for SKUs missing from it. It sets how many colours
        /// SetColors sends.
        /// </summary>
        public int SegmentsCount { get { return DeviceDescription.segmentNums; } }
        /// <summary>
        /// Counts failed status polls. Each scan reply resets it, and the device is dropped once it
        /// exceeds 15.
        /// </summary>
        public int LostCount { get; internal set; }

        public void SetColors(IEnumerable<Color> colors) => Driver.SetColors(this, colors);
        public GoveeDriver Driver { get; }
        public DateTime LastColorsChanged { get; internal set; }
        public bool OfficialListingSupport { get; internal set; }
        public bool UnkownSupport { get; internal set; }

        public void Dispose()
        {
            Driver?.ReleaseDevice(this);
        }
    }

    public class DeviceSignature
    {
        public string ip { get; set; }
        public string device { get; set; }
        public string sku { get; set; }
        public string bleVersionHard { get; set; }
        public string bleVersionSoft { get; set; }
        public string wifiVersionHard { get; set; }
        public string wifiVersionSoft { get; set; }
    }

    public class IntRequest
    {
        public int value { get; set; }
    }
    public class PtRequest
    {
        public string pt { get; set; }

        public void SetPt(byte endData, params byte[] data)
        {
            SetPt(data, endData);
        }
        public void SetPt(IEnumerable<byte> data, byte endData)
        {
            List<byte> rgbData = data.ToList();
            // The frame is BB, the payload length as two big-endian bytes, the command byte, the
            // payload, then the XOR of all preceding bytes. A 300-byte payload gives the length
            // bytes 01 2C.
            List<byte> rgbCommand = new List<byte> { 0xBB, (byte)((rgbData.Count >> 8) & 0xFF), (byte)(rgbData.Count & 0xFF), endData };
            rgbCommand.AddRange(rgbData);
            byte xor = 0;
            for (int i = 0; i < rgbCommand.Count; i++)
            {
                xor ^= rgbCommand.ElementAt(i);
            }
            rgbCommand.Add(xor);
            pt = Convert.ToBase64String(rgbCommand.ToArray());
        }
    }
    public class DeviceStatus
    {
        public int onOff { get; set; }
        public int brightness { get; set; }
        public string pt { get; set; }
    }

    public class EmptyRequest
    {
    }
}
