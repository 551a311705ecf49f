// Stand-in for Melanchall.DryWetMidi (outside library, not served): the MIDI input devices of Windows
// (winmm.dll) and the control change messages they send, holding only what the parts call. Other
// short messages come as plain MidiEvents; system exclusive input is not opened.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melanchall.DryWetMidi.Core;

namespace Melanchall.DryWetMidi.Core
{
    public class MidiEvent
    {
    }

    public class ControlChangeEvent : MidiEvent
    {
        /// <summary>
        /// Number and value are plain bytes in this stub. DryWetMidi types them as SevenBitNumber.
        /// </summary>
        public ControlChangeEvent(byte controlNumber, byte controlValue)
        {
            ControlNumber = controlNumber;
            ControlValue = controlValue;
        }

        public byte ControlNumber { get; }

        public byte ControlValue { get; }
    }
}

namespace Melanchall.DryWetMidi.Devices
{
    public class MidiEventReceivedEventArgs : EventArgs
    {
        public MidiEventReceivedEventArgs(MidiEvent midiEvent)
        {
            Event = midiEvent;
        }

        public MidiEvent Event { get; }
    }

    public class ErrorOccurredEventArgs : EventArgs
    {
        public ErrorOccurredEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public sealed class InputDevice : IDisposable
    {
        private const int MimData = 0x3C3;
        private const int CallbackFunction = 0x30000;

        private delegate void MidiInProc(IntPtr handle, int message, IntPtr instance, IntPtr param1, IntPtr param2);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct MidiInCaps
        {
            public ushort Mid;
            public ushort Pid;
            public uint DriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;
            public uint Support;
        }

        [DllImport("winmm.dll")] private static extern int midiInGetNumDevs();
        [DllImport("winmm.dll", CharSet = CharSet.Unicode)] private static extern int midiInGetDevCaps(IntPtr deviceId, out MidiInCaps caps, int size);
        [DllImport("winmm.dll")] private static extern int midiInOpen(out IntPtr handle, int deviceId, MidiInProc callback, IntPtr instance, int flags);
        [DllImport("winmm.dll")] private static extern int midiInStart(IntPtr handle);
        [DllImport("winmm.dll")] private static extern int midiInStop(IntPtr handle);
        [DllImport("winmm.dll")] private static extern int midiInClose(IntPtr handle);

        private readonly int id;
        private IntPtr handle;
        private MidiInProc callback;

        private InputDevice(int id, string name)
        {
            this.id = id;
            Name = name;
        }

        public string Name { get; }

        public event EventHandler<MidiEventReceivedEventArgs> EventReceived;

        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        public static IEnumerable<InputDevice> GetAll()
        {
            var devices = new List<InputDevice>();
            int count = midiInGetNumDevs();
            for (int i = 0; i < count; i++)
            {
                if (midiInGetDevCaps((IntPtr)i, out var caps, Marshal.SizeOf(typeof(MidiInCaps))) == 0)
                {
                    devices.Add(new InputDevice(i, caps.Name));
                }
            }
            return devices;
        }

        public void StartEventsListening()
        {
            if (handle != IntPtr.Zero)
            {
                return;
            }
            callback = OnMessage;
            int result = midiInOpen(out handle, id, callback, IntPtr.Zero, CallbackFunction);
            if (result != 0)
            {
                handle = IntPtr.Zero;
                // DryWetMidi reports a failed open as a MidiDeviceException, not an
                // InvalidOperationException.
                throw new InvalidOperationException($"The MIDI input device {Name} could not be opened (error {result}).");
            }
            midiInStart(handle);
        }

        /// <summary>A short message packs status, first and second data byte into the low three bytes.</summary>
        private void OnMessage(IntPtr source, int message, IntPtr instance, IntPtr param1, IntPtr param2)
        {
            if (message != MimData)
            {
                return;
            }
            try
            {
                int data = param1.ToInt32();
                int status = data & 0xFF;
                // The channel in the low four status bits is dropped here. DryWetMidi's event
                // keeps it as Channel.
                MidiEvent midiEvent = (status & 0xF0) == 0xB0
                    ? new ControlChangeEvent((byte)((data >> 8) & 0x7F), (byte)((data >> 16) & 0x7F))
                    : new MidiEvent();
                EventReceived?.Invoke(this, new MidiEventReceivedEventArgs(midiEvent));
            }
            catch (Exception exception)
            {
                ErrorOccurred?.Invoke(this, new ErrorOccurredEventArgs(exception));
            }
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                midiInStop(handle);
                midiInClose(handle);
                handle = IntPtr.Zero;
            }
        }
    }
}
