/*
 * Drives the LEDs of a HID device matched by vendor and product ID, using an IPhysicalMapper that
 * turns each LED index and an LedDeviceState into a colour. GetDevice picks the device, and the
 * private constructor opens its stream. SendLeds then writes the colours on a background task as a
 * series of output reports. An LedDeviceStateComparer and the refreshTask field keep writes down:
 * a state is sent only if it changed or a refresh is forced, and only when no transfer is in
 * flight. Clear and Dispose wait briefly for that task before acting.
 */
using LanleLio.Interfaces;
using LanleLio.Mapper;
using HidSharp;
using SimHub;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LanleLio
{
    public class GSIGTMax32Driver : IDisposable, ILedButtonsDriver
    {
        private HidDevice device;
        private readonly IPhysicalMapper mapper;
        private HidStream hs;
        private LedDeviceStateComparer stateComparer = new LedDeviceStateComparer();
        private Task refreshTask;

        public bool IsConnected { get; private set; } = true;

        private GSIGTMax32Driver(HidDevice device, IPhysicalMapper mapper)
        {
            this.device = device;
            // A failed open marks the driver disconnected, so SendLeds never starts a write to the
            // stream.
            if (device.TryOpen(out hs))
            {
                IsConnected = true;
            }
            else
            {
                IsConnected = false;
            }

            this.device = device;
            this.mapper = mapper;
        }

        public static ILedButtonsDriver GetDevice(IPhysicalMapper mapper)
        {
            HidDevice device = null;
            var devices = DeviceList.Local.GetHidDevices(0x35F9, 4).ToList();
            // Each match with output reports overwrites device, so the last such one in the list
            // wins; if none has any, null is returned.
            foreach (var d in devices)
            {
                if (d.GetReportDescriptor().OutputReports.Any())
                {
                    device = d;
                }
            }

            if (device != null)
            {
                return new GSIGTMax32Driver(device, mapper);
            }

            return null;
        }

        public bool SendLeds(LedDeviceState state, bool forceRefresh)
        {
            try
            {
                bool changed = stateComparer.HasChanged(state);
                bool taskIsEmpty = refreshTask == null;
                // A call made while a transfer is still running returns false without recording
                // the state, so the next call still sees it as changed and sends it.
                if ((changed || forceRefresh) && taskIsEmpty)
                {
                    if (IsConnected)
                    {
                        refreshTask = Task.Run(() =>
                        {
                            try
                            {
                                var buffer = new byte[65];
                                const int bufferSize = 19;
                                const int totalLeds = 76;
                                // 76 LEDs at 19 per report gives 4 reports, at offsets 0, 19, 38
                                // and 57, each carrying 19 LEDs.
                                int numLoops = (int)Math.Ceiling((double)totalLeds / bufferSize);

                                for (int i = 0; i < numLoops; i++)
                                {
                                    int offset = i * bufferSize;
                                    int ledCount = Math.Min(bufferSize, totalLeds - offset);
                                    int bufferIndex = 1; // Buffer index 1 is the start of the actual payload. Buffer index 0 is the report id.
                                    buffer[bufferIndex++] = 0xA1;
                                    buffer[bufferIndex++] = (byte)(i == numLoops - 1 ? 0x10 : 0x08); //0x08 LED_DATA_CONTINUING, 0x10 LED_DATA_FINAL
                                    buffer[bufferIndex++] = 0x00;
                                    buffer[bufferIndex++] = (byte)offset;
                                    buffer[bufferIndex++] = (byte)ledCount;
                                    // Colours follow the five header bytes from index 6; 19 LEDs
                                    // take 57 bytes, ending at index 62 of the 65-byte buffer.
                                    for (int j = 0; j < ledCount; j++)
                                    {
                                        int ledIndex = j + offset;
                                        var color = mapper.GetColor(ledIndex, state);
                                        buffer[bufferIndex + j * 3] = color.R;
                                        buffer[bufferIndex + j * 3 + 1] = color.G;
                                        buffer[bufferIndex + j * 3 + 2] = color.B;
                                    }
                                    hs.Write(buffer);
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.Current.Error("Device connection lost (GSIGTMax32)");
                                Logging.Current.Debug(e.ToString());
                                IsConnected = false;
                            }
                            finally
                            {
                                // Clearing the field, also after a failure, lets the next SendLeds
                                // call start a new transfer.
                                refreshTask = null;
                            }
                        });
                    }

                    // The state is recorded even when disconnected, so an unchanged state is not
                    // retried unless forceRefresh is set.
                    stateComparer.SetLastState(state);
                    return true;
                }
            }
            catch (Exception)
            {
                IsConnected = false;
                return false;
            }

            return false;
        }

        public void Dispose()
        {
            refreshTask?.Wait(500);
            IsConnected = false;
            hs?.Close();
            hs?.Dispose();
        }

        public void Clear()
        {
            refreshTask?.Wait(500);
            SendLeds(LedDeviceState.CreateEmpty(), true);
            refreshTask?.Wait(500);
        }
    }
}
