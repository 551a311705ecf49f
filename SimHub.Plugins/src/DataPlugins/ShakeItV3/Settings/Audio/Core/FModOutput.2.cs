/*
 * Drives one audio device through FMOD Studio, described by an AudioChannelSettings. Configure
 * creates the studio system, chooses ASIO or WASAPI from the output id, finds the driver whose
 * GUID appears in that id, and initializes it. It then loads the banks and engine events and sets
 * up the mix matrix and the lowpass and highpass DSPs on the master channel group. A 10 ms timer
 * runs the studio update while connected. UpdateOutput, under the same lock, keeps one
 * IFModChannel per effect and channel map pair, creating, updating and disposing channels as the
 * mappings change. Connection and error state are copied back to the settings object by
 * UpdateOutputStatus, and settings events re-apply mix levels or filters, or raise the rebuild
 * flag.
 */
using log4net;
using MathNet.Numerics;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Threading;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    public class FModOutput : IDisposable, IOutput
    {
        public readonly AudioChannelSettings Output;

        /// <summary>
        /// When true, InitDriver creates an FModChannelTester for this output after the FMOD system
        /// is initialized.
        /// </summary>
        private readonly bool allocateTester;

        /// <summary>
        /// Keeps the delegate passed to setCallback referenced, so the garbage collector cannot
        /// collect it while FMOD still holds the native pointer.
        /// </summary>
        private FMOD.SYSTEM_CALLBACK callback;

        private FModChannelTester ChannelTester;

        /// <summary>
        /// Keyed by the effect plus its channel map, so one effect routed through two maps gets two
        /// channels; an entry lives across UpdateOutput calls until its pair leaves the mappings or
        /// the channel asks for a rebuild.
        /// </summary>
        private Dictionary<Tuple<EffectBase, EffectToChannelsMap>, IFModChannel> Channels
            = new Dictionary<Tuple<EffectBase, EffectToChannelsMap>, IFModChannel>();

        /// <summary>
        /// The map captured at construction; Dispose detaches its MapChanged handler separately,
        /// because Output.GlobalChannelsSettingsEx may point to another map by then.
        /// </summary>
        private EffectToChannelsMap CurrentSettings;

        private FMOD.DSP highpass;

        /// <summary>
        /// Set by a failed Configure or by the FMOD error callback, cleared by Configure and Close,
        /// and published through UpdateOutputStatus.
        /// </summary>
        private bool isError;

        /// <summary>
        /// Time of the last dispatched device volume change; SetVolume resends the volume once more
        /// than 2 seconds have passed, even if it has not changed.
        /// </summary>
        private DateTime lastvolumeset;

        private FMOD.DSP lowpass;

        /// <summary>
        /// The master channel group's first DSP at init time, with metering enabled;
        /// UpdateMeteringInfo reads levels from it.
        /// </summary>
        private FMOD.DSP headDSP;

        private FMOD.System system;

        private FMOD.Studio.System studiosystem;

        /// <summary>
        /// Only Output_ModeChanged sets this; it is reported through RequireRebuild.
        /// </summary>
        private bool requireRebuild = false;

        private System.Timers.Timer updatetimer;

        public virtual void Restore()
        {
        }

        internal void FlushCommands()
        {
            if (IsConnected)
            {
                Check(this.studiosystem.flushCommands());
            }
        }

        /// <summary>
        /// Serializes the timer's studio update, UpdateOutput and Close, so the studio system is
        /// not released while another thread updates or uses it.
        /// </summary>
        private readonly object updateLock = new object();

        public FModOutput(AudioChannelSettings output, bool allocateTester)
        {
            // Read before Configure, because InitDriver caps the device channel count by this
            // value.
            this.SoftwareChannelsCount = output.GetSoftwareChannels();
            Logging.Current.Info("Allocating FMOD output for " + output.Name);
            this.Output = output;
            this.allocateTester = allocateTester;
            this.Output.ModeChanged += this.Output_ModeChanged;
            this.Output.FilterChanged += this.Output_FilterChanged;
            this.CurrentSettings = this.Output.GlobalChannelsSettingsEx;
            this.CurrentSettings.MapChanged += this.GlobalChannelsSettingsEx_MapChanged;
            // Connects at once; the timer is started afterwards, and its handler skips work until
            // IsConnected is true.
            this.Configure();
            this.updatetimer = new System.Timers.Timer(10);
            this.updatetimer.Elapsed += Updatetimer_Elapsed;
            this.updatetimer.Start();
        }

        /// <summary>
        /// Runs on a thread pool thread every 10 ms; a failing update makes Check throw out of this
        /// handler.
        /// </summary>
        private void Updatetimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock(updateLock)
            {
                if (IsConnected) Check(studiosystem.update());

            }
        }

        public int InterfaceChannelsCount
        {
            get;
            private set;
        }

        public int SoftwareChannelsCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts at an impossible value, so the first SetVolume call always counts as a change and
        /// sets the device volume.
        /// </summary>
        private float lastVolume = -1000;

        /// <summary>
        /// 8×8 matrix stored row by row; SetMixLevels writes only the diagonal, so input channel i
        /// feeds output channel i alone.
        /// </summary>
        private float[] mixMatrix = new float[64];

        public DateTime? LastErrorDate
        {
            get;
            private set;
        }

        public bool IsConnected
        {
            get;
            private set;
        }

        /// <summary>
        /// For example, a 2-channel interface with 8 software channels gives 2.
        /// </summary>
        public int GetEffectiveChannelsCount() 
        {
            return Math.Min(InterfaceChannelsCount, SoftwareChannelsCount);
        }

        /// <summary>
        /// Turns any non-OK FMOD result into an Exception carrying the result name; the surrounding
        /// try blocks in Configure, Close and SetVolume catch it.
        /// </summary>
        public void Check(FMOD.RESULT res)
        {
            if (res != FMOD.RESULT.OK)
            {
                throw new Exception(res.ToString());
            }
        }


        /// <summary>
        /// Stops the timer before Close, and Close takes the update lock, so teardown waits for an
        /// update already in progress.
        /// </summary>
        public void Dispose()
        {
            Logging.Current.Info("Disposing FMOD output for " + this.Output.Name);
            this.Output.GlobalChannelsSettingsEx.MapChanged -= this.GlobalChannelsSettingsEx_MapChanged;
            this.CurrentSettings.MapChanged -= this.GlobalChannelsSettingsEx_MapChanged;
            this.Output.ModeChanged -= this.Output_ModeChanged;
            this.Output.FilterChanged -= this.Output_FilterChanged;
            
            this.updatetimer.Stop();
            this.Close();
            Output.IsConnected = false;
            UpdateOutputStatus();
        }


        /// <summary>
        /// Starts at -1, so the first real volume always reaches FMOD.
        /// </summary>
        private float lastMasterchannelGroupVolume = -1;

        /// <summary>
        /// Each diagonal gain is the map's Gain percent divided by 100, so 50 gives 0.5. Indices
        /// above the effective channel count get 0. For example, with a count of 2, entries 3 to 7
        /// are zero. It ends by re-applying the head DSP format.
        /// </summary>
        public void SetMixLevels()
        {
            for (int i = 0; i < 8; i++)
            {
                EffectToChannel toChannel = this.Output.GlobalChannelsSettingsEx.GetMap(i);
                this.mixMatrix[8 * i + i] = this.GetEffectiveChannelsCount() < i ? 0 : (float)(toChannel.Gain / 100d);
            }
            // Arguments are 8 outputs, 8 inputs and an input hop of 0, which tells FMOD to use the
            // input count as the row stride.
            Check(this.GetMasterChannelGroup().setMixMatrix(this.mixMatrix, 8, 8, 0));
            this.EnsureHeadDSPMode();
        }

        internal FMOD.System GetSystem()
        {
            return this.system;
        }

        internal FMOD.Studio.System GetStudioSystem()
        {
            return this.studiosystem;
        }

        internal FMOD.ChannelGroup GetMasterChannelGroup()
        {
            Check(this.system.getMasterChannelGroup(out FMOD.ChannelGroup channelGroup));
            return channelGroup;
        }

        /// <summary>
        /// The name must be one of the events loaded by LoadDescriptions; any other key makes the
        /// dictionary lookup throw.
        /// </summary>
        internal FMOD.Studio.EventInstance CreateEventInstance(string name)
        {
            FMOD.Studio.EventDescription desc = this.LoadedDescriptions[name];
            Check(desc.createInstance(out FMOD.Studio.EventInstance instance));
            return instance;
        }

        /// <summary>
        /// Skips the FMOD call when the volume is unchanged.
        /// </summary>
        private void SetMasterChannelGroupVolume(float volume)
        {
            if (this.lastMasterchannelGroupVolume != volume)
            {
                Check(this.GetMasterChannelGroup().setVolume(volume));
                this.lastMasterchannelGroupVolume = volume;
            }
        }

        /// <summary>
        /// The value is a percentage. With ControlVolume on, the Windows endpoint volume is set
        /// through NAudio and the FMOD master stays at 1. Otherwise the master channel group is
        /// scaled instead, so 75 gives 0.75. Errors are logged and never thrown, and lastVolume is
        /// recorded even after a failure.
        /// </summary>
        public void SetVolume(float value)
        {
            try
            {
                if (this.Output != null && this.Output.Available)
                {
                    if (this.Output.ControlVolume)
                    {
                        if (this.lastVolume != value || (DateTime.UtcNow - lastvolumeset).TotalSeconds > 2)
                        {
                            // Runs asynchronously on the WPF UI thread; lastvolumeset is taken at
                            // dispatch time, not when the change completes.
                            System.Windows.Application.Current.Dispatcher.InvokeAsync(() => {
                                try
                                {
                                    using (var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator())
                                    {
                                        var device = enumerator.GetDevice(this.Output.OutputId);
                                        if (device != null)
                                        {
                                            device.AudioEndpointVolume.MasterVolumeLevelScalar = (float)(value / 100d);
                                            // Unmutes in the same step, so a muted endpoint does
                                            // not silence the effects.
                                            device.AudioEndpointVolume.Mute = false;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.Current.Error("Unable to set device volume : " + ex.ToString());
                                }

                            }) ; lastvolumeset = DateTime.UtcNow;
                        }
                        SetMasterChannelGroupVolume(1);
                    }
                    else
                    {
                        SetMasterChannelGroupVolume((float)(value / 100d));
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error("Unable to set device volume : " + ex.ToString());
            }
            this.lastVolume = value;
        }

        /// <summary>
        /// Sets the master volume from globalGain first. Then, for each mapping whose container
        /// output is an AudioOutputBase, it fetches or creates the channel through that output's
        /// renderer and updates the renderer. Channels whose pair has left the mappings are
        /// dropped, and the channels touched in this pass are either updated or, if they ask for a
        /// rebuild, disposed. Finally it refreshes the meters.
        /// </summary>
        public void UpdateOutput(bool gameinrace, double globalGain, List<KeyValuePair<EffectOutput, EffectToChannelsMap>> mappings)
        {
            lock(updateLock) {
                if (IsConnected)
                {
                    SetVolume((float)globalGain);
                    int cc = 0;
                    List<IFModChannel> updatedChannels = new List<IFModChannel>(mappings.Count);
                    bool requirePreemptiveUpdate = false;
                    // One timestamp shared by all renderers in this pass.
                    var date = DateTime.UtcNow;
                    foreach (KeyValuePair<EffectOutput, EffectToChannelsMap> effect in mappings)
                    {
                        if (effect.Key.Container.Output is AudioOutputBase audioOutput)
                        {
                            var channelOutput = Channels.GetOrAdd(new Tuple<EffectBase, EffectToChannelsMap>(effect.Key.Effect, effect.Value), () => { return audioOutput.GetRenderer(effect.Key.Effect, effect.Key.Container).CreateChannel(this, effect.Key, effect.Value); });
                            channelOutput.UpdateRenderer(date);
                            // If any channel is preemptive, every channel gets Update(true) in the
                            // pass below.
                            requirePreemptiveUpdate |= channelOutput.IsPreemptive;
                            updatedChannels.Add(channelOutput);
                            cc++;
                        }
                    }

                    // Remove channels
                    foreach (var channeloutput in Channels.ToList())
                    {
                        if (!mappings.Any(i => i.Key.Effect == channeloutput.Key.Item1 && i.Value == channeloutput.Key.Item2))
                        {
                            channeloutput.Value.Dispose();
                            Channels.Remove(channeloutput.Key);
                        }
                    }
                    foreach (IFModChannel channel in updatedChannels) 
                    {
                        // A disposed and removed channel is created afresh by GetOrAdd on the next
                        // UpdateOutput call.
                        if (!channel.RequireRebuild())
                        {
                            channel.Update(requirePreemptiveUpdate);
                        }
                        else
                        {
                            channel.Dispose();
                            // Reverse lookup of the key by channel instance.
                            Channels.Remove(Channels.First(i => i.Value == channel).Key);
                        }
                    }
                    
                    // Runs after all channel updates, so the meters reflect this pass.
                    this.UpdateMeteringInfo();
                }
            }
        }

        /// <summary>
        /// IsConnected is cleared first, so the timer and UpdateOutput stop touching FMOD. The
        /// master volume is set to 0 before teardown. Any failure is logged and ends the remaining
        /// teardown steps. Status is published even when the output was not connected.
        /// </summary>
        internal void Close()
        {
            lock (updateLock)
            {
                if (IsConnected)
                {
                    this.IsConnected = false;
                    try
                    {
                        this.GetMasterChannelGroup().setVolume(0);
                        foreach (KeyValuePair<Tuple<EffectBase, EffectToChannelsMap>, IFModChannel> item in this.Channels)
                        {
                            item.Value.Dispose();
                        }
                        this.ChannelTester?.Dispose();
                        this.ChannelTester = null;
                        foreach (var soundbank in this.LoadedBanks)
                        {
                            Check(soundbank.unload());
                        }
                        Check(this.GetMasterChannelGroup().removeDSP(this.lowpass));
                        Check(this.lowpass.release());
                        Check(this.GetMasterChannelGroup().removeDSP(this.highpass));
                        Check(this.highpass.release());
                        Check(this.studiosystem.release());
                    }
                    catch (Exception ex)
                    {
                        Logging.Current.Error(ex);
                    }
                }
                this.IsConnected = false;
                this.isError = false;
                this.UpdateOutputStatus();
            }
        }

        /// <summary>
        /// Returns IsConnected. Driver -2 means the device was not found, which is logged as an
        /// error without an exception. On an exception the error state is recorded and the studio
        /// system is released if it was created, with any failure there ignored.
        /// </summary>
        internal bool Configure()
        {
            string oldoutputid = this.Output.OutputId;
            if (this.IsConnected)
            {
                this.Close();
            }
            this.isError = false;
            this.IsConnected = false;
            int systemRate = 0;
            int channels = 0;

            try
            {
                this.CreateSystem();
                this.GetCoreSystem();
                // The output type must be chosen before initialization; ids starting with "ASIO:"
                // use ASIO, all others use WASAPI.
                if (oldoutputid.StartsWith("ASIO:"))
                {
                    this.SetOutput(FMOD.OUTPUTTYPE.ASIO);
                }
                else
                {
                    this.SetOutput(FMOD.OUTPUTTYPE.WASAPI);
                }
                // Also fills systemRate and channels from the matched driver.
                int driver = this.FindDriver(oldoutputid, ref systemRate, ref channels);
                if (driver != -2)
                {
                    // Caps the channel count by the software channels; for example, an 8-channel
                    // device with 2 software channels initializes with 2.
                    this.InitDriver(driver, systemRate, Math.Min(SoftwareChannelsCount, channels));
                    this.LoadBanks();
                    this.LoadDescriptions();
                }
                else
                {
                    this.IsConnected = false;
                    this.LastErrorDate = DateTime.UtcNow;
                    this.isError = true;
                    Logging.Current.Error("Can't connect to output : output not found");
                }
            }
            catch (Exception ex)
            {
                Logging.Current.Error("Can't connect to output " + ex.ToString());
                this.LastErrorDate = DateTime.UtcNow;
                this.IsConnected = false;
                this.isError = true;
                try
                {
                    if (this.studiosystem.isValid())
                    {
                        this.studiosystem.release();
                    }
                }
                catch
                {
                }
            }
            UpdateOutputStatus();
            return IsConnected;
        }

        private void SetOutput(FMOD.OUTPUTTYPE outputType)
        {
            Check(this.system.setOutput(outputType));
        }

        private void GetCoreSystem()
        {
            Check(this.studiosystem.getCoreSystem(out this.system));
        }

        private void CreateSystem()
        {
            Check(FMOD.Studio.System.create(out this.studiosystem));
        }

        /// <summary>
        /// The strings bank is what lets LoadDescription look events up by their "event:/" path.
        /// </summary>
        private void LoadBanks()
        {
            this.LoadBank("ShakeIt/Banks/Master.bank");
            this.LoadBank("ShakeIt/Banks/Master.strings.bank");
            this.LoadBank("ShakeIt/Banks/Vehicles.bank");

            // Blocks until the sample data of every bank has loaded.
            Check(this.studiosystem.flushSampleLoading());
        }

        private Dictionary<string, FMOD.Studio.EventDescription> LoadedDescriptions = new Dictionary<string, FMOD.Studio.EventDescription>();

        private void LoadDescriptions()
        {
            this.LoadDescription("event:/Vehicles/Car Engine 1");
            this.LoadDescription("event:/Vehicles/Car Engine 2");
            this.LoadDescription("event:/Vehicles/Car Engine 3");
        }

        private void LoadDescription(string Key)
        {
            Check(this.studiosystem.getEvent(Key, out FMOD.Studio.EventDescription description));
            this.LoadedDescriptions.Add(Key, description);
        }

        private List<FMOD.Studio.Bank> LoadedBanks = new List<FMOD.Studio.Bank>();

        /// <summary>
        /// Flushing commands makes the bank load complete before loadSampleData is requested;
        /// DECOMPRESS_SAMPLES decompresses the samples at load time.
        /// </summary>
        private void LoadBank(string filename)
        {
            Check(this.studiosystem.loadBankFile(filename, FMOD.Studio.LOAD_BANK_FLAGS.DECOMPRESS_SAMPLES, out FMOD.Studio.Bank temp));
            this.LoadedBanks.Add(temp);
            Check(this.studiosystem.flushCommands());
            Check(temp.loadSampleData());
        }

        /// <summary>
        /// The order matters. The callback is set before init so device loss and errors are
        /// reported. Mix levels come after init because EnsureHeadDSPMode needs headDSP. The DSPs
        /// are created before SetFiltersParameters, which uses them. IsConnected is set last, so
        /// the timer starts updating only once setup has succeeded.
        /// </summary>
        private void InitDriver(int driver, int systemRate, int channels)
        {
            this.callback = new FMOD.SYSTEM_CALLBACK(this.CallBackHandler);
            Check(this.system.setCallback(this.callback, FMOD.SYSTEM_CALLBACK_TYPE.DEVICELOST | FMOD.SYSTEM_CALLBACK_TYPE.ERROR));
            this.InitFMODSystem(driver, systemRate, channels);
            this.InterfaceChannelsCount = channels;
            this.Output.InterfaceChannels = channels;
            if (this.allocateTester)
            {
                this.ChannelTester = new FModChannelTester(this, CurrentSettings);
                this.ChannelTester.InitOutput(this, this.system);
            }
            this.SetMixLevels();
            this.InitDSPs();
            this.SetFiltersParameters();
            this.IsConnected = true;
        }

        /// <summary>
        /// Both filters start bypassed and are inserted at index 0; the highpass goes in second, so
        /// it ends up ahead of the lowpass. headDSP was fetched before these inserts, so it still
        /// refers to the DSP that was first at that time.
        /// </summary>
        private void InitDSPs()
        {
            Check(this.system.createDSPByType(FMOD.DSP_TYPE.LOWPASS, out this.lowpass));
            Check(this.lowpass.setBypass(true));
            Check(this.GetMasterChannelGroup().addDSP(0, this.lowpass));

			Check(this.system.createDSPByType(FMOD.DSP_TYPE.HIGHPASS, out this.highpass));
            Check(this.highpass.setBypass(true));
            Check(this.GetMasterChannelGroup().addDSP(0, this.highpass));

        }

        /// <summary>
        /// Uses RAW speaker mode with at most 8 channels, so a 6-channel device gets 6 and a
        /// 12-channel device gets 8; the studio system is then initialized with 1024 channels.
        /// </summary>
        private void InitFMODSystem(int driver, int systemRate, int channels)
        {
            Check(this.system.setDriver(driver));
            Check(this.system.setSoftwareFormat(0, FMOD.SPEAKERMODE.RAW, Math.Min(channels, 8)));
            Check(this.studiosystem.initialize(1024, FMOD.Studio.INITFLAGS.NORMAL, FMOD.INITFLAGS.NORMAL, IntPtr.Zero));
            Check(GetMasterChannelGroup().getDSP(0, out headDSP));
            // Enables metering on both the input and the output of the head DSP.
            headDSP.setMeteringEnabled(true, true);
        }
        /// <summary>
        /// Forces an 8-channel RAW 7.1 format on the head DSP, matching the 8 channels that
        /// UpdateMeteringInfo reads.
        /// </summary>
        public void EnsureHeadDSPMode()
        {
            headDSP.setChannelFormat(FMOD.CHANNELMASK._7POINT1, 8, FMOD.SPEAKERMODE.RAW);
        }
        /// <summary>
        /// Copies RMS and peak levels for channels 0 to 7 into Output.LevelInfos.
        /// </summary>
        private void UpdateMeteringInfo()
        {
            this.Check(this.headDSP.getMeteringInfo(out _, out FMOD.DSP_METERING_INFO data));
            for (int i = 0; i < 8; i++)
            {
                this.Output.LevelInfos[i].RMSLevel = data.rmslevel[i];
                this.Output.LevelInfos[i].PeakLevel = data.peaklevel[i];
            }
        }

        /// <summary>
        /// Returns the first driver whose GUID appears in the device id, compared
        /// case-insensitively. The out values are overwritten for each driver checked, so when
        /// nothing matches they hold the last driver's rate and channels, and -2 is returned.
        /// </summary>
        private int FindDriver(string deviceId, ref int systemRate, ref int channels)
        {
            int driver = -2;
            int numberOfDrivers = 0;
            numberOfDrivers = GetNumDrivers();
            for (int i = 0; i < numberOfDrivers; i++)
            {
                GetDriversInfos(out systemRate, out channels, i, out Guid guid, out _, out _);
                if (deviceId.ToLower().Contains(guid.ToString().ToLower()))
                {
                    driver = i;
                    break;
                }
            }
            return driver;
        }

        private void GetDriversInfos(out int systemRate, out int channels, int id, out Guid guid, out FMOD.SPEAKERMODE speakerMode, out string name)
        {
            // The driver name is read into a 128-character buffer.
            Check(this.system.getDriverInfo(id, out name, 128, out guid, out systemRate, out speakerMode, out channels));
        }

        private int GetNumDrivers()
        {
            Check(this.system.getNumDrivers(out int numberOfDrivers));
            return numberOfDrivers;
        }

        /// <summary>
        /// A positive commanddata1 is read as an ERRORCALLBACK_INFO. Invalid-handle and
        /// channel-stolen errors are ignored, and event-not-found is only logged. Any other error,
        /// and any callback without that data such as device loss, is logged and flags the output
        /// as failed with LastErrorDate set. OK is returned in every case.
        /// </summary>
        private FMOD.RESULT CallBackHandler(IntPtr systemraw, FMOD.SYSTEM_CALLBACK_TYPE type, IntPtr commanddata1, IntPtr commanddata2, IntPtr userdata)
        {
            if (((int)commanddata1) > 0)
            {
                FMOD.ERRORCALLBACK_INFO info = (FMOD.ERRORCALLBACK_INFO)Marshal.PtrToStructure(commanddata1, typeof(FMOD.ERRORCALLBACK_INFO));
                string functionname = info.functionname;
                string functionparams = info.functionparams;
                if (info.result == FMOD.RESULT.ERR_INVALID_HANDLE)
                {
                    return FMOD.RESULT.OK;
                }
                if (info.result == FMOD.RESULT.ERR_CHANNEL_STOLEN)
                {
                    return FMOD.RESULT.OK;
                }
                if (info.result == FMOD.RESULT.ERR_EVENT_NOTFOUND)
                {
                    Logging.Current.Info("Fmod event not found : " + info.result.ToString() + " " + type.ToString() + " " + new System.Diagnostics.StackTrace().ToString());
                    return FMOD.RESULT.OK;
                }
                Logging.Current.Info("Output reset after event : " + info.functionname.ToString() + info.result.ToString() + " " + type.ToString() + " " + new System.Diagnostics.StackTrace().ToString());
            }
            else
            {
                Logging.Current.Info("Output reset after event : " + type.ToString() + " " + new System.Diagnostics.StackTrace().ToString());
            }
            this.LastErrorDate = DateTime.UtcNow;
            this.isError = true;
            this.UpdateOutputStatus();
            return FMOD.RESULT.OK;
        }

        private void GlobalChannelsSettingsEx_MapChanged(object sender, EventArgs e)
        {
            // Mix levels need the master channel group, which exists only while connected.
            if (this.IsConnected)
            {
                this.SetMixLevels();
            }
        }

        private void Output_FilterChanged(object sender, EventArgs e)
        {
            Logging.Current.Debug("Setting filter settings");
            this.SetFiltersParameters();
        }

        private void Output_ModeChanged(object sender, EventArgs e)
        {
            requireRebuild = true;
        }

        public bool RequireRebuild() 
        { 
            return requireRebuild;
        }

        /// <summary>
        /// Parameter 0 is the cutoff frequency on both FMOD filter types; each filter is bypassed
        /// when its Use flag is off.
        /// </summary>
        private void SetFiltersParameters()
        {
            lowpass.setParameterFloat(0, Output.LowPassFilter);
            lowpass.setBypass(!Output.UseLowPassFilter);
            
            highpass.setParameterFloat(0, Output.HighPassFilter);
            highpass.setBypass(!Output.UseHighPassFilter);
        }

        /// <summary>
        /// Also clears IsIdling each time the status is published.
        /// </summary>
        private void UpdateOutputStatus()
        {
            Output.IsConnected = IsConnected;
            Output.IsError = isError;
            Output.IsIdling = false;
        }
    }
}
