/*
 * Drives an LED and button panel over a serial line using a command protocol. Every command is six
 * 0xff bytes followed by an ASCII command name and optional argument bytes. Query replies come
 * back as CRLF-terminated lines or as raw bytes. GetDevice opens the port, reads the LED count and
 * a protocol string, and builds the driver; on EEPROM panels the constructor then reads the preset
 * count, brightness, current preset and every preset's colors. SendLeds is called repeatedly. It
 * first handles preset or reset requests and device-reported changes, then writes a whole color
 * frame on a background task, allowing only one such task at a time.
 */
using LanleLio.Base;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SimHub;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using TaltaZa.Serial;

namespace LanleLio
{
    /// <summary>
    /// Per-state settings read from LedDeviceState.ExtraData. SendLeds sends Brightness with each
    /// frame; on EEPROM panels it compares PresetId with the device's current preset and treats
    /// RequestDefaults as a reset request.
    /// </summary>
    public class OEMProtocolDriverExtraData
    {
        public int Brightness { get; set; }
        public int PresetId { get; set; }
        public bool RequestDefaults { get; set; }
    }

    internal class SHSerialPortOEMProtocolDriver : SHSerialPort
    {
        public SHSerialPortOEMProtocolDriver(string portName, int baudRate) : base(portName, baudRate)
        {
            WriteTimeout = 2000;
            ReadTimeout = 5000;
            DtrEnable = true;
            RtsEnable = true;
            // This later assignment replaces the 5000 above, so a reply that takes longer than
            // half a second raises a timeout.
            ReadTimeout = 500;
            // ReadLine, and with it every integer and string reply, is split on CRLF.
            NewLine = "\r\n";
        }

    }

    internal static class OEMProtocolDriverSerialExtensions
    {
        /// <summary>
        /// Brightness is cast to a single byte, so only 0 to 255 reach the device unchanged; 300
        /// would arrive as 44.
        /// </summary>
        public static void SendBrightness(this SHSerialPortOEMProtocolDriver sp, int brightness)
        {
            sp.WriteCommand("sbrig", new byte[] { (byte)brightness });
        }

        /// <summary>
        /// Throws FormatException if the reply line is not an integer, and the port's timeout
        /// exception if no line arrives in time; callers rely on their own try blocks.
        /// </summary>
        private static int ReadInt(this SHSerialPortOEMProtocolDriver sp)
        {
            return int.Parse(sp.ReadLine());
        }

        /// <summary>
        /// C# prefers an applicable instance method over an extension, so this call goes to the
        /// port's own ReadLine rather than back into this method.
        /// </summary>
        private static string ReadLine(this SHSerialPortOEMProtocolDriver sp)
        {
            return sp.ReadLine();
        }

        /// <summary>
        /// Query pattern used for every numeric value: send the command, then block on one reply
        /// line. For example, a device answering "2\r\n" to gpres makes this return 2.
        /// </summary>
        public static int GetIntCommand(this SHSerialPortOEMProtocolDriver sp, string command, params byte[] leadingdata)
        {
            sp.WriteCommand(command, leadingdata);
            return sp.ReadInt();
        }
        public static string GetStringCommand(this SHSerialPortOEMProtocolDriver sp, string command, params byte[] leadingdata)
        {
            sp.WriteCommand(command, leadingdata);
            return sp.ReadLine();
        }

        /// <summary>
        /// Framing shared by all commands. Pending input is discarded first so that a stale reply
        /// cannot be read as the answer to this command. Then come six 0xff bytes, the command's
        /// characters as single bytes and any argument bytes. For example, spres with argument 3
        /// sends 6 + 5 + 1 = 12 bytes.
        /// </summary>
        public static void WriteCommand(this SHSerialPortOEMProtocolDriver sp, string command, params byte[] leadingdata)
        {
            sp.ReadExisting();
            sp.Write(new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff}, 0, 6);
            var bytes = command.Select(i => (byte)i).ToArray();
            sp.Write(bytes, 0, bytes.Length);
            if (leadingdata != null && leadingdata.Length > 0)
            {
                sp.Write(leadingdata, 0, leadingdata.Length);
            }
        }
    }

    

    public class OEMProtocolDriver : DriverBase, IDisposable, ILedButtonsDriver
    {
        SHSerialPortOEMProtocolDriver device;
        NeutralButtonsMapper neutralButtonsMapper = new NeutralButtonsMapper();
        NeutralLedsMapper neutralLedsMapper = new NeutralLedsMapper();
        /// <summary>
        /// Background task writing the current frame. It is non-null while a frame is in flight and
        /// cleared in its finally block. SendLeds uses it both as a busy flag and to keep EEPROM
        /// queries off the port during a write.
        /// </summary>
        Task refreshTask;
        /// <summary>
        /// totalLedcount is the count the device reported, while the two physical counts come from
        /// the caller; frames always carry exactly totalLedcount color triples.
        /// </summary>
        readonly int totalLedcount;
        readonly int physicalLedscount;
        readonly int physicalButtonscount;
        /// <summary>
        /// Orderings hold 1-based indexes into the mapper's LED or button colors, one entry per
        /// physical slot; null means slot order.
        /// </summary>
        readonly int[] physicalLedsOrdering;
        readonly int[] physicalButtonsOrdering;

        public event EventHandler BrightnessChanged;

        public event EventHandler ColorsChanged;

        public bool HasEeeprom { get; }
        public int Ledcount { get; }
        public int Brightness { get; private set; }

        /// <summary>
        /// Read from the device in the constructor on EEPROM panels; stays 0 otherwise.
        /// </summary>
        public int TotalPresetCount { get; private set; }

        public int CurrentPresetId { get; private set; }
        /// <summary>
        /// One inner list per preset, each holding totalLedcount colors in device order. It is
        /// replaced whole on each re-read and is not set on panels without EEPROM.
        /// </summary>
        public List<List<Color>> PresetsColors { get; private set; }

        /// <summary>
        /// The preset count is read first because ReadEepromColors loops over TotalPresetCount. Any
        /// failure in these queries leaves IsConnected false, and the object is still returned by
        /// GetDevice.
        /// </summary>
        private OEMProtocolDriver(SHSerialPortOEMProtocolDriver device, int totalLedcount, int physicalLedscount, int physicalButtonscount, int[] physicalLedsOrdering, int[] physicalButtonsOrdering, bool hasEeeprom)
        {
            this.device = device;
            this.totalLedcount = totalLedcount;
            this.physicalLedscount = physicalLedscount;
            this.physicalButtonscount = physicalButtonscount;
            this.physicalLedsOrdering = physicalLedsOrdering;
            this.physicalButtonsOrdering = physicalButtonsOrdering;
            HasEeeprom = hasEeeprom;
            try
            {
                if (HasEeeprom)
                {
                    TotalPresetCount = device.GetIntCommand("gmpid");
                    ReadBrightness();
                    ReadCurrrentPresetId(device);
                    ReadEepromColors(device, totalLedcount);
                }
            }
            catch
            {
                IsConnected = false;
                return;
            }
            // Drops any bytes left over from the queries so the first frame starts with an empty
            // input buffer.
            device.ReadExisting();
            IsConnected = true;
        }

        

        private void ReadCurrrentPresetId(SHSerialPortOEMProtocolDriver device)
        {
            CurrentPresetId = device.GetIntCommand("gpres");            
        }

        /// <summary>
        /// Requests each preset in turn and reads its colors as raw bytes, three per LED in R, G, B
        /// order, with no line ending. For example, 3 presets and 16 LEDs read 3 × 48 = 144 bytes.
        /// The preset index goes out as one byte. ColorsChanged fires after the new list replaces
        /// the old one.
        /// </summary>
        private void ReadEepromColors(SHSerialPortOEMProtocolDriver device, int totalLedcount)
        {
            var newPResetColors = new List<List<Color>>();            
            for (var j = 0; j < TotalPresetCount; j++)
            {
                var colors = new List<Color>();
                device.WriteCommand("gpled", new byte[] { (byte)j });
                for (int i = 0; i < totalLedcount; i++)
                {
                    var r = (byte)device.ReadByte();
                    var g = (byte)device.ReadByte();
                    var b = (byte)device.ReadByte();
                    colors.Add(Color.FromArgb(r, g, b));
                }
                newPResetColors.Add(colors);
            }           
            PresetsColors = newPResetColors;            
            ColorsChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Convenience overload for panels without EEPROM.
        /// </summary>
        public static ILedButtonsDriver GetDevice(int physicalLedscount, int physicalButtonscount, int[] physicalLedsOrdering, int[] physicalButtonsOrdering, params SerialPortRequest[] requests)
        {
            return GetDevice(physicalLedscount, physicalButtonscount, physicalLedsOrdering, physicalButtonsOrdering, false, requests);
        }

        /// <summary>
        /// Returns null when no port matches the requests, when the protocol reply differs from the
        /// exact expected string, or when opening or querying throws; the port is disposed in the
        /// last two cases. The LED count is asked for before the protocol check and becomes the
        /// frame length.
        /// </summary>
        public static ILedButtonsDriver GetDevice(int physicalLedscount, int physicalButtonscount, int[] physicalLedsOrdering, int[] physicalButtonsOrdering, bool hasEeproom, params SerialPortRequest[] requests)
        {
            var device = SerialPortDescriptionHelper.GetSerialPort(requests);
            SHSerialPortOEMProtocolDriver spdriver = null;

            

            if (device != null)
            {
                try
                {
                    spdriver = new SHSerialPortOEMProtocolDriver(device.PortName, 115200);
                    spdriver.SetUsage("Standard device");

                    spdriver.SetConnectPriority(ConnectPriority.High);
                    spdriver.Open();

                    var currentledcount = spdriver.GetIntCommand("ledsc");
                    var protocol = spdriver.GetStringCommand("proto");
                    if (protocol != "SIMHUB_1.0")
                    {
                        spdriver?.Dispose();
                        spdriver = null;
                        Logging.Current.Error($"Wrong device protcol version '{protocol}'");
                        return null;
                    }

                    return new OEMProtocolDriver(spdriver, currentledcount, physicalLedscount, physicalButtonscount, physicalLedsOrdering, physicalButtonsOrdering, hasEeproom);                    
                }
                catch (Exception e)
                {
                    spdriver?.Dispose();
                    Logging.Current.Error(e.ToString());
                }
            }
            return null;
        }

        public IPhysicalMapper GetPhysicalMapper()
        {
            return neutralLedsMapper;
        }

        public void Dispose()
        {
            // Gives a running frame up to one second to finish before the port is closed under it.
            refreshTask?.Wait(1000);
            device.Close();
            device?.Dispose();
        }

        /// <summary>
        /// EEPROM panels are left as they are. Others are blanked by forcing an empty frame. The
        /// first wait lets a running frame finish so the busy check in SendLeds lets the blank
        /// frame through, and the second gives it time to be written.
        /// </summary>
        public void Clear()
        {
            if (!HasEeeprom)
            {
                refreshTask?.Wait(2000);
                SendLeds(LedDeviceState.CreateEmpty(), true);
                refreshTask?.Wait(2000);
            }
        }

        /// <summary>
        /// Returns true when a frame was started, an EEPROM action was handled or the port was
        /// found closed. Returns false when nothing changed, a frame is still being written or an
        /// exception was caught. In the false cases the state is not recorded, so the next call
        /// with it still counts as changed.
        /// </summary>
        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            var extraData = state.ExtraData as OEMProtocolDriverExtraData;
            if (!device.IsOpen)
            {
                device?.Dispose();
                IsConnected = false;
                return true;
            }
            try
            {
                var totalLedCount = physicalButtonscount + physicalLedscount;
                // EEPROM work is skipped while a frame is being written, since both use the same
                // port; when it handles something, no frame is sent on this call.
                if (HasEeeprom && refreshTask == null)
                {
                    if (ProcessEepromData(extraData))
                    {
                        return true;
                    }
                }

                // A brightness different from the last one sent also forces a frame; a missing
                // ExtraData counts as brightness 0.
                if (stateComparer.HasChanged(state) | forceRefresh || (Brightness != (extraData?.Brightness ?? 0)))
                {
                    // Only one frame task runs at a time: a task still running makes this call
                    // return false without writing.
                    if (refreshTask == null ||
                        refreshTask?.Status == TaskStatus.RanToCompletion ||
                        refreshTask?.Status == TaskStatus.Faulted)
                    {
                        refreshTask = Task.Run(() =>
                        {
                            try
                            {                                
                                if (HasEeeprom)
                                {
                                    // extraData is dereferenced here, so panels with presets need
                                    // OEMProtocolDriverExtraData on every state.
                                    device.SendBrightness(extraData.Brightness);
                                }                                
                                      
                                // Only the first 11 bytes of this buffer are written, as the
                                // command header; the color data follows in 3-byte writes below.
                                var buffer = new byte[12 + 3 * totalLedCount + 3];
                                var data = new byte[3];
                                buffer[0] = 0xff;
                                buffer[1] = 0xff;
                                buffer[2] = 0xff;
                                buffer[3] = 0xff;
                                buffer[4] = 0xff;
                                buffer[5] = 0xff;
                                buffer[6] = (byte)'s';
                                buffer[7] = (byte)'l';
                                buffer[8] = (byte)'e';
                                buffer[9] = (byte)'d';
                                buffer[10] = (byte)'s';
                                device.Write(buffer, 0, 11);

                                // s counts the triples written and stops at totalLedcount, so LEDs
                                // fill the frame first and buttons follow. For example, 10 LEDs, 4
                                // buttons and a device count of 16 give 10 LED triples, 4 button
                                // triples and 2 black triples: 11 + 48 + 3 = 62 bytes in all. With
                                // a count of 12, only the first 2 buttons are sent.
                                int s = 0;
                                for (int c = 0; c < physicalLedscount && s < totalLedcount; s++, c++)
                                {
                                    // Ordering entries are 1-based: an entry of 3 in slot 0 sends
                                    // mapper color 2.
                                    var i = physicalLedsOrdering != null ? physicalLedsOrdering[c] - 1 : s;
                                    var color = neutralLedsMapper.GetColor(i, state, false);
                                    data[0] = color.R;
                                    data[1] = color.G;
                                    data[2] = color.B;
                                    device.Write(data, 0, 3);
                                }
                                for (int c = 0; c < physicalButtonscount && s < totalLedcount; c++, s++)
                                {
                                    // Without an ordering, buttons are numbered from zero after
                                    // the LEDs.
                                    var i = physicalButtonsOrdering != null ? physicalButtonsOrdering[c] - 1 : s - physicalLedscount;
                                    var color = neutralButtonsMapper.GetColor(i, state, false);
                                    data[0] = color.R;
                                    data[1] = color.G;
                                    data[2] = color.B;
                                    device.Write(data, 0, 3);
                                }                                
                                // Pads the frame up to the device's LED count with black.
                                while (s < totalLedcount)
                                {
                                    data[0] = 0;
                                    data[1] = 0;
                                    data[2] = 0;
                                    device.Write(data, 0, 3);
                                    s++;
                                }
                                // Fixed three-byte end marker closing the frame.
                                data[0] = 0xff;
                                data[1] = 0xfe;
                                data[2] = 0xfd;
                                device.Write(data, 0, 3);
                            }
                            catch (Exception e)
                            {
                                Logging.Current.Error(e.ToString());
                                // A failed write marks the driver disconnected but leaves the port
                                // open.
                                IsConnected = false;
                                Logging.Current.Error(e.ToString());
                            }
                            finally
                            {
                                // Clearing the task here is what lets the next SendLeds start a
                                // new frame and run EEPROM queries.
                                refreshTask = null;
                            }
                        });
                        // The state and brightness are recorded as soon as the task is queued,
                        // before it has written anything.
                        stateComparer.SetLastState(state);
                        Brightness = extraData?.Brightness ?? 0;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                device?.Dispose();
                Logging.Current.Error(e.ToString());
                IsConnected = false;
            }
            return false;
        }

        /// <summary>
        /// Handles at most one action per call. In order: a factory reset, then a preset switch,
        /// then changes reported by the device. extraData must not be null here.
        /// </summary>
        private bool ProcessEepromData(OEMProtocolDriverExtraData extraData)
        {
            if (extraData.RequestDefaults)
            {
                // After a reset, whichever values the device flags as changed are read back.
                device.WriteCommand("reset");
                ProcessEEPROMChanges();
                return true;
            }
            // CurrentPresetId is updated from the device's reply, so if the device keeps its old
            // preset this branch runs again on the next call.
            if (extraData.PresetId != CurrentPresetId)
            {
                SetCurrentPresetId(extraData.PresetId);
                return true;
            }
            if (ProcessEEPROMChanges())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The gchan reply is read and discarded between the switch and the re-reads. The preset id
        /// is then asked back from the device rather than taken from pid.
        /// </summary>
        private void SetCurrentPresetId(int pid)
        {
            device.WriteCommand("spres", new byte[] { (byte)pid });
            device.GetIntCommand("gchan");
            ReadCurrrentPresetId(device);
            ReadEepromColors(device, totalLedcount);
        }

        private bool ProcessEEPROMChanges()
        {
            var hasProcessed = false;
            // The reply is a bit set: 4 re-reads the preset id, 2 the colors and 1 the brightness.
            // For example, 6 re-reads the preset id and colors only. Any positive value counts as
            // handled, even one with none of these bits.
            var changes = device.GetIntCommand("gchan");
            if (changes > 0)
            {
                if ((changes & 4) > 0)
                {
                    ReadCurrrentPresetId(device);
                }
                if ((changes & 2) > 0)
                {
                    ReadEepromColors(device, totalLedcount);
                }
                if ((changes & 1) > 0)
                {
                    ReadBrightness();
                }
                hasProcessed = true;
            }            
            return hasProcessed;
        }

        /// <summary>
        /// BrightnessChanged fires only when the value read differs from the stored one.
        /// </summary>
        private void ReadBrightness()
        {
            var brightness = device.GetIntCommand("gbrig");
            if (brightness != Brightness)
            {
                Brightness = brightness;
                BrightnessChanged?.Invoke(this, null);
            }
        }
    }
}
