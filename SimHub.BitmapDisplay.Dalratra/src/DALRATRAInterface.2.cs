/*
 * Drives DALRATRA USB display boards through libusb vendor control, bulk and interrupt transfers,
 * all sent through one static LibUsbWindows instance. GetInstanceInfos reads two 32-bit values
 * through I2C bridge requests and matches them against KnownModels to pick the resolution, margin,
 * touch mapping and board model. For MPRO boards it also reads the firmware version, which decides
 * whether LZ4 and partial updates are allowed. Pixel frames go out as a command header in a
 * control transfer followed by the pixel bytes in a bulk transfer. Touch reports come from an
 * interrupt endpoint and are decoded by TouchDecoder. LED colours are written over I2C in chunks
 * capped by MAX_I2C_PACK, so SetLedPack should run before InitLeds or RefreshLeds on boards that
 * need the larger limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimHub.BitmapDisplay.Core;
using System.Threading;
using System.Text;
using SimHub.LibUsbNative;
using SimHub.LibUsbNative.Interop.Linux;
using SimHub.LibUsbNative.Interop.Windows;
using SimHub.LibUsbNative.Interop.Windows.Model;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using static SimHub.Logging;
using SimHub.LibUsbNative.Interop;

namespace SimHub.BitmapDisplay.Dalratra
{
    /// <summary>
    /// Holds the result of GetInstanceInfos: the matched model, the board model, the raw screen and
    /// version values as hex strings, and the firmware-gated feature flags.
    /// </summary>
    public class DALRATRAInstanceInfo
    {
        public DALRATRAModel Model { get; set; }
        public BoardModel BoardModel { get; set; }
        public string Screen { get; set; }
        public string Version { get; set; }
        public bool AllowLZ4 { get; set; }
        public string FirmwareVersion { get; set; }

        public bool AllowPartialUpdates { get; set; }
    }

    public class DALRATRAModel
    {
        /// <summary>
        /// Leaves every property at its default, including a null TouchProcessor; only the other
        /// constructor substitutes the pass-through TouchProcessor when none is given.
        /// </summary>
        public DALRATRAModel()
        {
        }

        public DALRATRAModel(uint version, uint? code, string modelName, int width, int height, int margin = 0, bool brightnessRequiresRestart = false, bool landscape = false, TouchProcessor touchProcessor = null, bool invertFlip = false, BoardModel? boardModel = null, int? HWflipTarget = null, string minimumPartialUpdatesVersion = null)
        {
            Version = version;
            Code = code;
            ModelName = modelName;
            Width = width;
            Height = height;
            Margin = margin;
            BrightnessRequiresRestart = brightnessRequiresRestart;
            Landscape = landscape;
            // A null touchProcessor becomes the base TouchProcessor, which returns points
            // unchanged, so Transform can be called without a null check.
            TouchProcessor = touchProcessor ?? new TouchProcessor();
            InvertFlip = invertFlip;
            BoardModel = boardModel;
            this.HWFlipTarget = HWflipTarget;
            MinimumPartialUpdatesVersion = minimumPartialUpdatesVersion;
        }

        [Newtonsoft.Json.JsonProperty]
        public bool InvertFlip { get; private set; }

        public bool CanPhysicalFlip { get; private set; }

        public BoardModel? BoardModel { get; }      
        [Newtonsoft.Json.JsonProperty]
        public int? HWFlipTarget { get; }
        [Newtonsoft.Json.JsonProperty]
        public uint Version { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public uint? Code { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public int? Screen { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public string ModelName { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public int Width { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public int Height { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public int Margin { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public bool BrightnessRequiresRestart { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public bool Landscape { get; private set; }
        [Newtonsoft.Json.JsonProperty]
        public string MinimumPartialUpdatesVersion { get; private set; }
        [Newtonsoft.Json.JsonIgnore]
        public TouchProcessor TouchProcessor { get; private set; }
    }

    public class TouchProcessor : Object
    {
        /// <summary>
        /// Identity mapping used by models without a rotated touch panel.
        /// </summary>
        public virtual System.Drawing.Point Transform(System.Drawing.Point source, DALRATRAModel model)
        {
            return source;
        }
    }

    public class LandscapeTouchprocessor : TouchProcessor
    {
        /// <summary>
        /// Swaps the axes and mirrors the old X against the model width, e.g. Width 1024 and source
        /// (100, 200) give (200, 924).
        /// </summary>
        public override System.Drawing.Point Transform(System.Drawing.Point source, DALRATRAModel model)
        {
            return new System.Drawing.Point(source.Y, model.Width - source.X);
        }
    }

    public class ReverseLandscapeTouchProcessor : TouchProcessor
    {
        /// <summary>
        /// Mirrors the old Y against the width and shifts the old X down by 430, e.g. Width 1024
        /// and source (500, 100) give (924, 70).
        /// </summary>
        public override System.Drawing.Point Transform(System.Drawing.Point source, DALRATRAModel model)
        {
            return new System.Drawing.Point(model.Width - source.Y, source.X-430);
        }
    }

    public class Touch180TouchProcessor : TouchProcessor
    {
        /// <summary>
        /// Mirrors both axes, e.g. on the 800x800 model source (100, 50) becomes (700, 750).
        /// </summary>
        public override System.Drawing.Point Transform(System.Drawing.Point source, DALRATRAModel model)
        {
            return new System.Drawing.Point(model.Width - source.X, model.Height - source.Y);
        }
    }

    public class DALRATRAInterface
    {
        /// <summary>
        /// Request types are built by adding direction, type and recipient: OUT gives 0x00 + 0x40 +
        /// 0x00 = 0x40, IN gives 0x80 + 0x40 + 0x00 = 0xC0.
        /// </summary>
        const byte USB_DIRECTION_OUT = 0x00;
        const byte USB_DIRECTION_IN = 0x80;
        const byte USB_TYPE_VENDOR = 0x40;
        const byte USB_RECIPIENT_DEVICE = 0x00;
        const byte MOSI_AppSendCodeAndParam = 0xB0;
        const byte MOSI_AppI2CWrite = 0xB5;
        const byte MISO_AppI2CReadReg = 0xB6;
        const byte MISO_AppI2CGetStatus = 0xB7;
        const byte BitmapStream_Basic = 0x2C;
        const byte Backlight_BasicControl = 0x51;

        /// <summary>
        /// Largest payload v2s_i2c_write_reg8 accepts in one I2C write; it stays 16 until
        /// SetLedPack changes it for this instance.
        /// </summary>
        byte MAX_I2C_PACK { get; set; } = 16;
        /// <summary>
        /// I2C address of the LED controller that InitLeds and RefreshLeds write to.
        /// </summary>
        static readonly byte I2C_IS31BL = 0x74;

        /// <summary>
        /// Within each lookup stage of GetInstanceInfos the first matching entry wins. For example,
        /// Version 4 with code 12 selects the 480x480 square entry, while Version 4 with an
        /// unlisted code falls through to the code-less TOSHIBA-2122 entry in a later stage.
        /// Constructor arguments are positional: version, code, name, width, height, margin,
        /// brightnessRequiresRestart, landscape, touch processor, invertFlip, board model.
        /// </summary>
        private static readonly List<DALRATRAModel> KnownModels = new List<DALRATRAModel> {
            //Legacty V1 Devices have no graphic code
            new DALRATRAModel(5, uint.MaxValue, "SLM5.0-81FPC-A", 854, 480, 320),
            new DALRATRAModel(5, 0, "D500FPC9373-C", 854, 480, 320),
            new DALRATRAModel(5, 3, "D500FPC931A-A", 854, 480, 0),
            new DALRATRAModel(5, null, "Generic 5\"", 854, 480, 320),
           //New devices come with graphic codes
           new DALRATRAModel(772, null, "D430FPC9316-A", 800, 480, 0, true),
            new DALRATRAModel(4, 2, "DALRATRA-4NDNV7B", 800, 480, 0),
            new DALRATRAModel(4, 12, "DALRATRA-4INCH-SQUARE-SCREEN", 480, 480),
            new DALRATRAModel(2055, 13, "DALRATRA-7.85IN-SNAKE", 1280, 400),
            new DALRATRAModel(8, 11, "DALRATRA-7.0IN-SCREEN", 1024, 600, 0, false, true, new ReverseLandscapeTouchProcessor()),
            new DALRATRAModel(4, null, "TOSHIBA-2122", 800, 480),
            new DALRATRAModel(2820, uint.MaxValue, "D397FPC9367-B", 800, 480),
            new DALRATRAModel(260, uint.MaxValue, "DJN-1922", 800, 480),
            new DALRATRAModel(260, 1, "SLM4.0-33FPC-A", 800, 480),
            new DALRATRAModel(260, 2, "DALRATRA-4NDNV10B", 800, 480),
            new DALRATRAModel(1027, null, "DALRATRA-3.4INCH-R-SCREEN", 800, 800, 0, false, false, new Touch180TouchProcessor(), true, BoardModel.MPRO),
            new DALRATRAModel(10, null, "DALRATRA-10IN-SCREEN", 1024, 600, 0, false, true, new LandscapeTouchprocessor(), true, HWflipTarget: 1),
            new DALRATRAModel(7, null, "D680FPC930G-A", 800, 480, 0, false, true, new LandscapeTouchprocessor(), false, minimumPartialUpdatesVersion: "0.20"),
            new DALRATRAModel(0, null, "Generic", 800, 480),
        };

        public class TouchDecoder
        {
            /// <summary>
            /// Unpacks one 4-byte touch point: 12-bit X from the low nibble of b0 plus b1, 2-bit
            /// type from the top of b0, 12-bit Y from the low nibble of b2 plus b3, and 4-bit id
            /// from the high nibble of b2. For example, bytes 0x81 0x2C 0x13 0x20 give x 300, type
            /// 2, y 800, id 1.
            /// </summary>
            public static (int x, int y, int type, int id) ReadPoint(byte[] data, int offset)
            {
                byte b0 = data[offset];
                byte b1 = data[offset + 1];
                byte b2 = data[offset + 2];
                byte b3 = data[offset + 3];

                int rawX = ((b0 & 0x0F) << 8) | b1;
                int type = (b0 >> 6) & 0x03;
                int rawY = ((b2 & 0x0F) << 8) | b3;
                int id = (b2 >> 4) & 0x0F;

                return (rawX, rawY, type, id);
            }

            /// <summary>
            /// Walks two 6-byte records starting at offset 3, each being a 4-byte point, a weight
            /// byte and a misc byte, and prints those with id 0 or 1.
            /// </summary>
            public static void ParseTouch(byte[] cmd, int width, int height)
            {
                int offset = 0x03; // start of touch data

                for (int i = 0; i < 2; i++)
                {
                    var (x, y, type, id) = ReadPoint(cmd, offset + i * 6);
                    byte w = cmd[offset + i * 6 + 4];
                    byte m = cmd[offset + i * 6 + 5];

                    if (id < 2)
                    {
                        string[] TYPE = { "PRESS", "HOVER", "DRAG" };
                        // Type values 0, 1 and 2 map to PRESS, HOVER and DRAG; the only other
                        // value the 2-bit field can hold, 3, prints as UNKNOWN.
                        string t = type < TYPE.Length ? TYPE[type] : "UNKNOWN";

                        Console.WriteLine($"{id}:{t} ({x}, {y}) weight={w} misc={m}");
                    }
                }
            }
        }
        public void SetLedPack(BoardModel model)
        {
            // V7B boards get 16 bytes per I2C write and every other board gets 59, which with the
            // 4-byte header still fits the 64-byte packet in v2s_i2c_write_reg8.
            MAX_I2C_PACK = model == BoardModel.V7B ? (byte)16 : (byte)59;
        }

        /// <summary>
        /// Shared by every DALRATRAInterface instance and used for all transfers below.
        /// </summary>
        static LibUsbWindows LibUsbWindows = new LibUsbWindows();

        /// <summary>
        /// Blanks the screen by announcing a full frame with the bitmap stream header and then
        /// bulk-sending zero bytes to endpoint 0x02.
        /// </summary>
        public void ClearScreen(IntPtr deviceHandle, DALRATRAModel model)
        {
            byte[] STCommand = GetBitmapStreamCommandHeader(model);

            //Clear

            int BufferSize = GetBufferSize(model);
            // Sized with GetBufferSize, which includes the model margin, so it is at least as long
            // as the width * height * 2 bytes actually sent.
            byte[] HandleData = new byte[BufferSize];

            CheckResult(LibUsbWindows.libusb_control_transfer(deviceHandle,
                                        USB_DIRECTION_OUT + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE, // 0x40
                                        MOSI_AppSendCodeAndParam, // 0xB0
                                        0x0000,
                                        0x0000,
                                        STCommand,
                                        (ushort)STCommand.Length,
                                        200u));

            LibUsbWindows.libusb_bulk_transfer(deviceHandle, 0x2, HandleData, model.Width * model.Height * 2, out var transferred, 4000);
        }

        public void Flip(IntPtr deviceHandle, DALRATRAModel model)
        {
            // Does nothing for models without a HWFlipTarget; only the 10-inch entry in
            // KnownModels sets one.
            if (model.HWFlipTarget != null)
            {
                byte[] commandData = [0x00, 0x36, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00];
                // Byte 6 is set to 1 whatever value HWFlipTarget holds.
                commandData[6] = 1;
                CheckResult(LibUsbWindows.libusb_control_transfer(deviceHandle,
                      USB_DIRECTION_OUT + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE, // 0x40
                      MOSI_AppSendCodeAndParam, // 0xB0
                      0x0000,
                      0x0000,
                      commandData,
                      (ushort)commandData.Length,
                      200u));
            }
        }

        /// <summary>
        /// libusb reports errors as negative codes, so any negative Result is turned into an
        /// exception carrying that code; zero and positive byte counts pass.
        /// </summary>
        public void CheckResult(Result result)
        {
            if (result < 0)
            {
                throw new Exception($"DALRATRA USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
            }
        }

        public void QuitSleep(IntPtr deviceHandle)
        {
            // The transfer result is not passed to CheckResult, so a failure here does not throw.
            byte[] LightOnCommand = new byte[] { 0x00, 0x29 };

            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_OUT + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE, // 0x40
                MOSI_AppSendCodeAndParam, // 0xB0
                0x0000,
                0x0000,
                LightOnCommand,
                (ushort)LightOnCommand.Length,
                2000);
        }

        public DALRATRAInstanceInfo GetInstanceInfos(IntPtr deviceHandle)
        {
            // Screen is read before version; both go through the same three-step I2C bridge
            // exchange.
            uint screen = get_screen(deviceHandle);
            uint version = get_version(deviceHandle);

            // A version of 0xFF is widened to uint.MaxValue so it can match the entries whose Code
            // is uint.MaxValue.
            uint? simplifiedcode = version;
            if (simplifiedcode == 0xFF)
                simplifiedcode = 0xFFFFFFFF;
            // Keeps only the low 16 bits of the screen value, e.g. 0x00020104 becomes 0x0104 =
            // 260, which then matches the 260 entries.
            uint simplifiedVersion = screen & 0xFFFF;

            // Lookup order matters: exact screen and code first, then the low 16 bits of the
            // screen value with the code, then screen with a code-less entry, then the low 16 bits
            // with a code-less entry, and finally the Version 0 "Generic" entry, so model is never
            // null as long as that last entry stays in KnownModels.
            var model =
                KnownModels.FirstOrDefault(i => i.Version == screen && i.Code == simplifiedcode ) ??
                KnownModels.FirstOrDefault(i => i.Version == simplifiedVersion && i.Code == simplifiedcode ) ??
                KnownModels.FirstOrDefault(i => i.Version == screen && !i.Code.HasValue ) ??
                KnownModels.FirstOrDefault(i => i.Version == simplifiedVersion && !i.Code.HasValue ) ??
                KnownModels.FirstOrDefault(i => i.Version == 0x0);

            // A board model fixed in the KnownModels entry wins; otherwise it is derived from the
            // version value.
            var boardModel = model.BoardModel ?? GetBoardModel(version);

            // The firmware string is only requested from MPRO boards; other boards keep both
            // feature flags false.
            var firmware = boardModel == BoardModel.MPRO ? get_firwareversion(deviceHandle) : null;
            bool lz4 = false;
            bool partialUpdates = false;
            if (firmware != null && boardModel == BoardModel.MPRO)
            {
                // Each version check has its own try, so a firmware string the parser rejects
                // leaves that flag false without affecting the other.
                try
                {
                    lz4 = new DalratraVersionParser(firmware).CompareToVersion("0.22") >= 0;
                }
                catch (Exception)
                {
                }
                try
                {
                    partialUpdates = new DalratraVersionParser(firmware).CompareToVersion("0.15") >= 0;
                    // A model-specific minimum can raise the 0.15 bar. For example, D680FPC930G-A
                    // needs 0.20, so firmware 0.18 passes the first check but ends with partial
                    // updates off.
                    if (partialUpdates && model.MinimumPartialUpdatesVersion != null)
                    {
                        partialUpdates = new DalratraVersionParser(firmware).CompareToVersion(model.MinimumPartialUpdatesVersion) >= 0;
                    }
                }
                catch (Exception)
                {
                }
            }

            // "X2" prints hex with at least two digits, e.g. screen 5 gives "05" and 260 gives
            // "104".
            return new DALRATRAInstanceInfo { Screen = screen.ToString("X2"), Version = version.ToString("X2"), Model = model, BoardModel = boardModel, FirmwareVersion = firmware, AllowPartialUpdates = partialUpdates, AllowLZ4 = lz4 };
        }

        /// <summary>
        /// Versions 0, 1, 2 and uint.MaxValue map to V7B; every other value maps to MPRO.
        /// </summary>
        private BoardModel GetBoardModel(uint code)
        {
            if (code <= 2 || code == uint.MaxValue)
                return BoardModel.V7B;
            return BoardModel.MPRO;
        }

        private uint get_screen(IntPtr deviceHandle)
        {
            // The five request bytes are sent as an I2C write; the same buffer is then reused to
            // receive the reply.
            Byte[] TransData = new byte[5];
            TransData[0] = 0x51;
            TransData[1] = 0x02;
            TransData[2] = 0x04;
            TransData[3] = 0x1F;
            TransData[4] = 0xFC;
            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_OUT + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                MOSI_AppI2CWrite,
                0x0000,
                0x0000,
                TransData,
                5,
                200u);

            // Intermediate one-byte read-register step; its byte is overwritten by the status read
            // that follows.
            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_IN + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                MISO_AppI2CReadReg,
                0,
                0,
                TransData,
                1,
                200u);

            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_IN + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                MISO_AppI2CGetStatus,
                0x0000,
                0x0000,
                TransData,
                5,
                200u);

            // Skips byte 0 of the status reply and reads bytes 1 to 4 as an Int32 in machine byte
            // order. Transfer results are not checked, so a failed exchange returns whatever the
            // buffer held.
            return (uint)BitConverter.ToInt32(TransData, 1);
        }

        /// <summary>
        /// Same exchange as get_screen, differing only in the last request byte.
        /// </summary>
        private uint get_version(IntPtr deviceHandle)
        {
            Byte[] TransData = new byte[5];
            TransData[0] = 0x51;
            TransData[1] = 0x02;
            TransData[2] = 0x04;
            TransData[3] = 0x1F;
            TransData[4] = 0xF8;
            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_OUT + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                MOSI_AppI2CWrite,
                0x0000,
                0x0000,
                TransData,
                5,
                200u);

            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_IN + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                MISO_AppI2CReadReg,
                0,
                0,
                TransData,
                1,
                200u);

            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_IN + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                MISO_AppI2CGetStatus,
                0x0000,
                0x0000,
                TransData,
                5,
                200u);

            return (uint)BitConverter.ToInt32(TransData, 1);
        }

        private string get_firwareversion(IntPtr deviceHandle)
        {
            try
            {
                // Receive the 64-byte string
                byte[] buffer = new byte[128];
                // Vendor IN request that answers with up to 64 bytes of ASCII text.
                byte cmd = 0xA0;
                ushort wIndex = 0x0000;

                LibUsbWindows.libusb_control_transfer(
                    deviceHandle,
                    USB_DIRECTION_IN + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                    cmd,
                    0x0000,
                    wIndex,
                    buffer,
                    64,
                    200u);

                // The whole 128-byte buffer is decoded, so unused trailing bytes come through as
                // NUL characters.
                string returnMessage = System.Text.Encoding.ASCII.GetString(buffer);

                // Only replies starting with 'v' count. For example, "v0.22,xyz" splits to "v0.22"
                // and is trimmed to "0.22"; anything else, or any exception, yields null.
                if (returnMessage.StartsWith("v"))
                    return returnMessage.Split(',')[0].Trim().TrimStart('v').Trim();

            }
            catch (Exception)
            {
                
            }
            return null;
        }
        /// <summary>
        /// Reads an identifier with the same bridge exchange as get_screen but with a 9-byte status
        /// reply and a 100 ms timeout.
        /// </summary>
        public string GetScreenId(IntPtr deviceHandle)
        {
            Byte[] TransData = new byte[5];
            TransData[0] = 0x51;
            TransData[1] = 0x02;
            TransData[2] = 0x08;
            TransData[3] = 0x1F;
            TransData[4] = 0xF0;
            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_OUT + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                MOSI_AppI2CWrite,
                0x0000,
                0x0000,
                TransData,
                5,
                100u);

            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_IN + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                MISO_AppI2CReadReg,
                0,
                0,
                TransData,
                1,
                100u);

            Byte[] TransData2 = new byte[9];
            LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_IN + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE,
                MISO_AppI2CGetStatus,
                0x0000,
                0x0000,
                TransData2,
                9,
                100u);

            // Formats status bytes 1 to 8 as hyphen-separated hex pairs, e.g. "0A-FF-...",
            // skipping byte 0.
            return BitConverter.ToString(TransData2, 1);
        }

        public void SetBacklight(IntPtr deviceHandle, int backlight)
        {
            // The level is cast to byte, so values outside 0 to 255 wrap, e.g. 300 becomes 44.
            byte[] LightOnCommand = new byte[] { 0x00, Backlight_BasicControl, 0x02, 0x00, 0x00, 0x00, (byte)backlight, 0x00 };

            LibUsbWindows.libusb_control_transfer(deviceHandle,
                    USB_DIRECTION_OUT + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE, // 0x40
                    MOSI_AppSendCodeAndParam, // 0xB0
                    0x0000,
                    0x0000,
                    LightOnCommand,
                    (ushort)LightOnCommand.Length,
                    2000u);
        }

        /// <summary>
        /// Returns (false, null) when no report arrived within 50 ms, and (true, point or null)
        /// when one did. Any error other than a timeout throws through CheckResult.
        /// </summary>
        public Tuple<bool, Point?> GetTouchData(IntPtr deviceHandle, DALRATRAModel model)
        {
            byte[] touchData = new byte[128];
            Result result;
            if ((result = LibUsbWindows.libusb_interrupt_transfer(deviceHandle,
                0x81,
                touchData,
                128,
                out var transferred,
                50)) == Result.LIBUSB_ERROR_TIMEOUT)
            {
                return Tuple.Create<bool, Point?>(false, null);
            }
            else
            {
                CheckResult(result);
                // Decodes only the first point, at offset 3 of the report.
                var (rawX, rawY, type, id) = TouchDecoder.ReadPoint(touchData, 3);

                if (id < 2)
                {
                    // Only PRESS (0) and DRAG (2) produce a point; HOVER and unknown types return
                    // (true, null). The mapping is (Width - rawY, rawX) and does not use
                    // model.TouchProcessor, e.g. Width 800, rawX 300, rawY 100 gives (700, 300).
                    if (type == 0 || type == 2)
                        return new Tuple<bool, Point?>(true, new Point(model.Width - rawY, rawX));
                }
            }

            return Tuple.Create<bool, Point?>(true, null);
        }

        public int GetBufferSize(DALRATRAModel model)
        {
            // Two bytes per pixel plus the model margin, e.g. 854 * 480 * 2 + 320 = 820,160 bytes.
            return model.Width * model.Height * 2 + model.Margin;
        }

        public byte[] GetBitmapStreamCommandHeader(DALRATRAModel model)
        {
            var total = model.Width * model.Height * 2;
            // Six bytes: 0x00, the stream code, the pixel byte count as a 24-bit little-endian
            // value, then 0x00. For example, 800x480 gives 768,000 = 0x0BB800, sent as 0x00 0xB8
            // 0x0B. The margin is not counted.
            return new byte[6] { 0x00, BitmapStream_Basic, (byte)((total & 0x000000ff) >> 0), (byte)((total & 0x0000ff00) >> 8), (byte)((total & 0x00ff0000) >> 16), 0x00 };
        }

        public byte[] GetPartialDrawCommand(int width, int height, int x, int y)
        {
            var total = width * height * 2;
            // Same six-byte header for a width * height region, followed by x, y, width and height
            // as 16-bit little-endian values, making 14 bytes. For example, a 100x50 region gives
            // total 10,000 = 0x2710, sent as 0x10 0x27 0x00.
            return new byte[] { 0x00, BitmapStream_Basic, (byte)((total & 0x000000ff) >> 0), (byte)((total & 0x0000ff00) >> 8), (byte)((total & 0x00ff0000) >> 16), 0x00, (byte)((x & 0x00ff) >> 0), (byte)((x & 0xff00) >> 8), (byte)((y & 0x00ff) >> 0), (byte)((y & 0xff00) >> 8), (byte)((width & 0x00ff) >> 0), (byte)((width & 0xff00) >> 8), (byte)((height & 0x00ff) >> 0), (byte)((height & 0xff00) >> 8) };
        }

        private int v2s_i2c_write_reg8_byte(IntPtr deviceHandle, byte addr, byte reg, byte d)
        {
            // Single-byte wrapper around v2s_i2c_write_reg8.
            return v2s_i2c_write_reg8(deviceHandle, addr, reg, ref d, 1);
        }

        /// <summary>
        /// Writes size bytes starting at d to register reg of I2C device addr, then performs a
        /// one-byte read-register step. It returns -1 when size exceeds MAX_I2C_PACK, the negative
        /// libusb code if either transfer fails, and size otherwise. d must be the first of at
        /// least size readable bytes.
        /// </summary>
        private unsafe int v2s_i2c_write_reg8(IntPtr deviceHandle, byte addr, byte reg, ref byte d, byte size)
        {
            byte[] Data = new byte[64];

            if (size > MAX_I2C_PACK)
            {
                return -1;
            }

            Data[0] = addr;
            // The length byte counts the register byte plus the data bytes.
            Data[1] = (byte)(1 + size);
            Data[2] = 0x00; // speed ignored
            Data[3] = (byte)(reg & 0xff); // addr
                                          // combine register + data into one packet
            fixed (byte* E = &Data[0])
            {
                fixed (byte* src = &d)
                {
                    // Copies the payload right after the 4-byte header, so the packet sent is 4 +
                    // size bytes.
                    Native.memcpy((IntPtr)(E + 4), (IntPtr)(src + 0), (UIntPtr)size);
                }
            }

            int len = (int)LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_OUT + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE, // 0x40
                MOSI_AppI2CWrite, // 0xB5
                0x0000,
                0x0000,
                Data,
                (ushort)(4 + size),
                100u);
            if (len < 0)
            {
                return len;
            }

            len = (int)LibUsbWindows.libusb_control_transfer(deviceHandle,
                USB_DIRECTION_IN + USB_TYPE_VENDOR + USB_RECIPIENT_DEVICE, // 0xC0
                MISO_AppI2CReadReg, // 0xB6
                0x0000,
                0x0000,
                Data,
                1,
                100u);

            if (len < 0)
            {
                return len;
            }
            return size;
        }

        /// <summary>
        /// Splits a write longer than MAX_I2C_PACK into consecutive chunks, advancing the register
        /// by the chunk offset. For example, 18 bytes with a limit of 16 go to register 0 (16
        /// bytes) and register 16 (2 bytes). The results of individual chunks are not checked.
        /// </summary>
        private unsafe void v2s_i2c_write_reg8s(IntPtr deviceHandle, byte addr, byte reg, ref byte d, byte size)
        {
            int offset = 0;
            fixed (byte* src = &d)
            {
                while (offset < size)
                {
                    int chunk = Math.Min(size - offset, MAX_I2C_PACK);
                    v2s_i2c_write_reg8(deviceHandle, addr, (byte)(reg + offset), ref src[offset], (byte)chunk);
                    offset += chunk;
                }
            }
        }

        public void InitLeds(IntPtr deviceHandle)
        {
            // These single-byte register writes set up the LED controller in this exact order,
            // with a 1 ms pause between writing 0 and then 1 to register 0x0A.
            v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0xFD, 0x0B);
            v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0x0A, 0x00);
            Thread.Sleep(1);
            v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0x0A, 0x01);
            v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0x00, 0x01);
            v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0x01, 0x00);
            v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0xfd, 0x00);

            // zero out 0x0 - 180
            for (uint k = 0; k <= 180; k += 16)
            {
                byte[] Data = new byte[16]; // necessary to zero each write
                unsafe
                {
                    fixed (byte* ptr = Data)
                    {
                        v2s_i2c_write_reg8(deviceHandle, I2C_IS31BL, (byte)(k + 0x00), ref ptr[0], (byte)Data.Length);
                    }

                }
            }

            // just sends 18 bytes from 0x00-0x12
            {
                byte[] Data = Enumerable.Repeat((byte)0xFF, 18).ToArray(); // LED control: every LED on
                unsafe
                {
                    fixed (byte* ptr = Data)
                    {
                        // Runs after the zeroing loop, so registers 0 to 17 end at 0xFF.
                        v2s_i2c_write_reg8s(deviceHandle, I2C_IS31BL, 0x00 + 0x00, ref ptr[0], (byte)Data.Length);
                    }

                }
            }
        }

        public void RefreshLeds(IntPtr deviceHandle, List<System.Drawing.Color> colors, int ledCount)
        {
            // Packs three bytes per LED in R, G, B order.
            byte[] colorData = new byte[ledCount * 3];

            for (int i = 0; i < ledCount; i++)
            {
                // When colors has fewer than ledCount entries, the default Color gives 0 for R, G
                // and B, so the remaining LEDs are sent as off.
                var x = colors.ElementAtOrDefault(i);
                colorData[i * 3] = x.R;
                colorData[i * 3 + 1] = x.G;
                colorData[i * 3 + 2] = x.B;
            }

            unsafe
            {
                fixed (byte* data = colorData)
                {
                    // The colour block starts at register 0x24 and is chunked by
                    // v2s_i2c_write_reg8s. Its length is cast to byte, so the byte count must stay
                    // at or below 255, which means at most 85 LEDs.
                    v2s_i2c_write_reg8s(deviceHandle, I2C_IS31BL, 0x24, ref data[0], (byte)colorData.Length);
                }
            }
        }

        internal class Native
        {
            /// <summary>
            /// P/Invoke binding to the C runtime memcpy used by v2s_i2c_write_reg8 to copy payload
            /// bytes into the packet.
            /// </summary>
            [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);


            [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memset(IntPtr dest, int c, int byteCount);
        }
    }
}
