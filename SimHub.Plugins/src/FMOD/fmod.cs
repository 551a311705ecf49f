// Stands in for the C# wrapper of the FMOD low level engine (FMOD.System, ChannelGroup, DSP and their
// enums and structs), of which the program holds only CONSTANTS.cs. FMOD is a native audio engine that
// is not here: every call answers as the wrapper does when the engine can't be reached (no handle is
// ever made, so each call on one reports ERR_INVALID_HANDLE), and the callers' own error handling runs.
// Only the members the program calls.
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_CHANNEL_STOLEN,
        ERR_EVENT_NOTFOUND,
        ERR_FILE_NOTFOUND,
        ERR_INVALID_HANDLE,
    }

    public enum OUTPUTTYPE
    {
        AUTODETECT,
        WASAPI,
        ASIO,
    }

    public enum SPEAKERMODE
    {
        DEFAULT,
        RAW,
    }

    [Flags]
    public enum CHANNELMASK : uint
    {
        /// <summary>
        /// 0xFF sets the low eight bits, one per channel of a 7.1 layout.
        /// </summary>
        _7POINT1 = 0x00000FF,
    }

    [Flags]
    public enum SYSTEM_CALLBACK_TYPE : uint
    {
        /// <summary>
        /// These are flags, so a callback mask can combine several of them.
        /// </summary>
        DEVICELOST = 0x00000002,
        ERROR = 0x00000080,
    }

    [Flags]
    public enum INITFLAGS : uint
    {
        NORMAL = 0x00000000,
    }

    public enum DSP_TYPE
    {
        LOWPASS,
        HIGHPASS,
        OSCILLATOR,
    }

    public enum DSP_OSCILLATOR
    {
        TYPE,
        RATE,
    }

    public enum DSP_LOWPASS
    {
        CUTOFF,
    }

    public enum DSP_HIGHPASS
    {
        CUTOFF,
    }

    /// <summary>
    /// setCallback here neither stores nor invokes this delegate.
    /// </summary>
    public delegate RESULT SYSTEM_CALLBACK(IntPtr system, SYSTEM_CALLBACK_TYPE type, IntPtr commanddata1, IntPtr commanddata2, IntPtr userdata);

    [StructLayout(LayoutKind.Sequential)]
    public struct ERRORCALLBACK_INFO
    {
        public RESULT result;
        public string functionname;
        public string functionparams;
    }

    /// <summary>
    /// In the zeroed infos from getMeteringInfo both arrays are null and the counts are 0, so
    /// readers must check before indexing.
    /// </summary>
    public struct DSP_METERING_INFO
    {
        public int numsamples;
        public float[] peaklevel;
        public float[] rmslevel;
        public short numchannels;
    }

    /// <summary>
    /// A handle to a low level engine object; without the engine it never holds one.
    /// </summary>
    public struct HandleBase
    {
        public IntPtr handle;

        /// <summary>
        /// A default handle is IntPtr.Zero, so default and newly constructed values are invalid.
        /// </summary>
        public bool isValid() => handle != IntPtr.Zero;

        /// <summary>
        /// Every wrapper method returns this: OK only for a non-zero handle, otherwise
        /// ERR_INVALID_HANDLE.
        /// </summary>
        internal RESULT Call() => isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
    }

    public struct System
    {
        /// <summary>
        /// Nothing in this file assigns h, so every System is invalid and each call reports
        /// ERR_INVALID_HANDLE.
        /// </summary>
        private HandleBase h;

        public bool isValid() => h.isValid();

        public RESULT setOutput(OUTPUTTYPE output) => h.Call();

        public RESULT getNumDrivers(out int numdrivers)
        {
            // Out values are reset before the result is returned, so a failed call still hands
            // back 0, null or Guid.Empty.
            numdrivers = 0;
            return h.Call();
        }

        public RESULT getDriverInfo(int id, out string name, int namelen, out Guid guid, out int systemrate, out SPEAKERMODE speakermode, out int speakermodechannels)
        {
            name = null;
            guid = Guid.Empty;
            systemrate = 0;
            speakermode = SPEAKERMODE.DEFAULT;
            speakermodechannels = 0;
            return h.Call();
        }

        public RESULT setDriver(int driver) => h.Call();

        public RESULT setSoftwareFormat(int samplerate, SPEAKERMODE speakermode, int numrawspeakers) => h.Call();

        public RESULT getSoftwareFormat(out int samplerate, out SPEAKERMODE speakermode, out int numrawspeakers)
        {
            samplerate = 0;
            speakermode = SPEAKERMODE.DEFAULT;
            numrawspeakers = 0;
            return h.Call();
        }

        public RESULT setDSPBufferSize(uint bufferlength, int numbuffers) => h.Call();

        public RESULT getDSPBufferSize(out uint bufferlength, out int numbuffers)
        {
            bufferlength = 0;
            numbuffers = 0;
            return h.Call();
        }

        public RESULT setCallback(SYSTEM_CALLBACK callback, SYSTEM_CALLBACK_TYPE callbackmask) => h.Call();

        public RESULT getMasterChannelGroup(out ChannelGroup channelgroup)
        {
            // Objects returned through out parameters are default structs, so calls made on them
            // fail as well.
            channelgroup = new ChannelGroup();
            return h.Call();
        }

        public RESULT createDSPByType(DSP_TYPE type, out DSP dsp)
        {
            dsp = new DSP();
            return h.Call();
        }

        public RESULT playDSP(DSP dsp, ChannelGroup channelgroup, bool paused, out Channel channel)
        {
            channel = new Channel();
            return h.Call();
        }
    }

    public struct Channel
    {
        private HandleBase h;

        public bool isValid() => h.isValid();

        public RESULT setVolume(float volume) => h.Call();

        public RESULT setPaused(bool paused) => h.Call();

        public RESULT setMixMatrix(float[] matrix, int outchannels, int inchannels, int inchannel_hop) => h.Call();

        public RESULT stop() => h.Call();
    }

    public struct ChannelGroup
    {
        private HandleBase h;

        public bool isValid() => h.isValid();

        public RESULT setVolume(float volume) => h.Call();

        public RESULT setMixMatrix(float[] matrix, int outchannels, int inchannels, int inchannel_hop) => h.Call();

        public RESULT addDSP(int index, DSP dsp) => h.Call();

        public RESULT removeDSP(DSP dsp) => h.Call();

        public RESULT getDSP(int index, out DSP dsp)
        {
            dsp = new DSP();
            return h.Call();
        }
    }

    public struct DSP
    {
        private HandleBase h;

        public bool isValid() => h.isValid();

        public RESULT release() => h.Call();

        public RESULT setBypass(bool bypass) => h.Call();

        public RESULT setParameterFloat(int index, float value) => h.Call();

        public RESULT setMeteringEnabled(bool inputEnabled, bool outputEnabled) => h.Call();

        public RESULT setChannelFormat(CHANNELMASK channelmask, int numchannels, SPEAKERMODE source_speakermode) => h.Call();

        public RESULT getMeteringInfo(out DSP_METERING_INFO inputInfo, out DSP_METERING_INFO outputInfo)
        {
            inputInfo = new DSP_METERING_INFO();
            outputInfo = new DSP_METERING_INFO();
            return h.Call();
        }
    }
}
