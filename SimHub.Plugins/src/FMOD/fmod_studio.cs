// Stands in for the C# wrapper of the FMOD Studio engine (FMOD.Studio.System, Bank, EventDescription,
// EventInstance), of which the program holds no file. FMOD is a native audio engine that is not here:
// System.create answers that the engine library is not found (ERR_FILE_NOTFOUND) and makes no handle,
// so every later call reports ERR_INVALID_HANDLE and the callers' own handling of the failure runs.
// Only the members the program calls.
using System;

namespace FMOD.Studio
{
    [Flags]
    public enum INITFLAGS : uint
    {
        NORMAL = 0x00000000,
    }

    [Flags]
    public enum LOAD_BANK_FLAGS : uint
    {
        DECOMPRESS_SAMPLES = 0x00000002,
    }

    public struct System
    {
        private HandleBase h;

        public static RESULT create(out System system)
        {
            system = new System();
            return RESULT.ERR_FILE_NOTFOUND;
        }

        public bool isValid() => h.isValid();

        public RESULT initialize(int maxchannels, INITFLAGS studioflags, FMOD.INITFLAGS flags, IntPtr extradriverdata) => h.Call();

        public RESULT getCoreSystem(out FMOD.System coresystem)
        {
            coresystem = new FMOD.System();
            return h.Call();
        }

        public RESULT update() => h.Call();

        public RESULT flushCommands() => h.Call();

        public RESULT flushSampleLoading() => h.Call();

        public RESULT release() => h.Call();

        public RESULT loadBankFile(string filename, LOAD_BANK_FLAGS flags, out Bank bank)
        {
            bank = new Bank();
            return h.Call();
        }

        public RESULT getEvent(string path, out EventDescription _event)
        {
            _event = new EventDescription();
            return h.Call();
        }
    }

    public struct Bank
    {
        private HandleBase h;

        public bool isValid() => h.isValid();

        public RESULT loadSampleData() => h.Call();

        public RESULT unload() => h.Call();
    }

    public struct EventDescription
    {
        private HandleBase h;

        public bool isValid() => h.isValid();

        public RESULT createInstance(out EventInstance instance)
        {
            instance = new EventInstance();
            return h.Call();
        }
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public struct EventInstance
    {
        private HandleBase h;

        public bool isValid() => h.isValid();

        public RESULT start() => h.Call();

        public RESULT stop(STOP_MODE mode) => h.Call();

        public RESULT release() => h.Call();

        public RESULT setVolume(float volume) => h.Call();

        public RESULT setPitch(float pitch) => h.Call();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => h.Call();

        public RESULT getChannelGroup(out FMOD.ChannelGroup group)
        {
            group = new FMOD.ChannelGroup();
            return h.Call();
        }
    }
}
