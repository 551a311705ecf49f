/*
 * Drives one FMOD Studio system that plays effect channels on a single audio device. The
 * constructor subscribes to the settings events, starts a dedicated STA dispatcher thread for ASIO
 * devices, and runs Configure on it. It then starts a 10 ms timer that pumps the studio system
 * under updateLock. Configure selects the ASIO or WASAPI backend and finds the driver by GUID or
 * ASIO name. It initializes as many channels as both the routing and the device allow, adds
 * bypassable filters to the master group, and loads banks and event descriptions. UpdateOutput is
 * then called with the current effect mappings: it creates, updates or disposes one channel per
 * (effect, map) pair and copies meter levels back. Connection and error state are mirrored into
 * Output by UpdateOutputStatus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using FMOD;
using MathNet.Numerics;
using NAudio.CoreAudioApi;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core
{
    public class FModOutput : IDisposable, IOutput
    {
        /// <summary>
        /// Serializes the timer's studiosystem.update, UpdateOutput and Close, so the studio system
        /// is never pumped while channels change or while it is being released.
        /// </summary>
        private readonly object updateLock = new object();
        /// <summary>
        /// Keyed by the pair (effect, channel map), so the same effect routed through two maps gets
        /// two separate channels; Tuple equality compares both parts.
        /// </summary>
        private Dictionary<Tuple<Effects.EffectBase, EffectToChannelsMap>, IFModChannel> Channels = new Dictionary<Tuple<Effects.EffectBase, EffectToChannelsMap>, IFModChannel>();
        public readonly AudioChannelSettings Output;
        private readonly bool allocateTester;
        /// <summary>
        /// Keeps the delegate handed to FMOD reachable from this object, because native code holds
        /// only a function pointer to it.
        /// </summary>
        private SYSTEM_CALLBACK callback;
        private FModChannelTester ChannelTester;
        private EffectToChannelsMap CurrentSettings;
        private DSP highpass;
        private bool isError;
        private DateTime lastvolumeset;
        /// <summary>
        /// Starts at -1000 so the first SetVolume call always counts as a change.
        /// </summary>
        private float lastVolume = -1000;
        private DSP lowpass;
        private DSP headDSP;
        /// <summary>
        /// An 8x8 matrix stored row by row: row = hardware output channel, column = logical input
        /// channel, 64 entries in all.
        /// </summary>
        private float[] mixMatrix = new float[64];
        private readonly ManualResetEventSlim asioDispatcherReady = new ManualResetEventSlim(false);
        private FMOD.System system;
        private FMOD.Studio.System studiosystem;
        private Dispatcher asioDispatcher;
        private Thread asioThread;
        /// <summary>
        /// Starts at -1 so the first SetMasterChannelGroupVolume call always reaches FMOD.
        /// </summary>
        private float lastMasterchannelGroupVolume = -1;
        /// <summary>
        /// Set by mode changes or by routing changes that alter the channel count; this class only
        /// exposes it through RequireRebuild and never clears it.
        /// </summary>
        private bool requireRebuild;
        private System.Timers.Timer updatetimer;
        private List<FMOD.Studio.Bank> LoadedBanks = new List<FMOD.Studio.Bank>();
        private Dictionary<string, FMOD.Studio.EventDescription> LoadedDescriptions = new Dictionary<string, FMOD.Studio.EventDescription>();

        public FModOutput(AudioChannelSettings output, bool allocateTester)
        {
            // Read first because Configure logs it and SetMixLevels uses it to drop logical
            // channels that do not exist.
            SoftwareChannelsCount = output.GetSoftwareChannels();

            Logging.Current.Info("Allocating FMOD output for " + output.Name);
            Output = output;
            this.allocateTester = allocateTester;
            Output.ModeChanged += Output_ModeChanged;
            Output.ChannelRoutingChanged += Output_ChannelRoutingChanged;
            Output.FilterChanged += Output_FilterChanged;
            CurrentSettings = Output.GlobalChannelsSettingsEx;
            CurrentSettings.MapChanged += GlobalChannelsSettingsEx_MapChanged;
            // The apartment must exist before Configure so that, for ASIO, the FMOD system is
            // created and initialized on that thread.
            StartAsioApartment();
            RunOnRequiredApartment(() => Configure());
            // Elapsed runs on thread-pool threads every 10 ms; ticks do nothing until Configure
            // has set IsConnected.
            updatetimer = new System.Timers.Timer(10);
            updatetimer.Elapsed += Updatetimer_Elapsed;
            updatetimer.Start();
        }

        public virtual void Restore()
        {
        }

        internal void FlushCommands()
        {
            if (IsConnected != false)
                Check(studiosystem.flushCommands());
        }

        private void Updatetimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (updateLock)
            {
                if (IsConnected != false)
                    Check(studiosystem.update());
            }
        }

        public int InterfaceChannelsCount { get; private set; }
        private int DriverChannelsCount { get; set; }
        public int SoftwareChannelsCount { get; private set; }

        public int GetEffectiveChannelsCount()
        {
            return Math.Min(InterfaceChannelsCount, SoftwareChannelsCount);
        }

        public DateTime? LastErrorDate { get; private set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Turns any non-OK FMOD result into an exception carrying the result name, so a failed
        /// call aborts the whole sequence that made it.
        /// </summary>
        public void Check(RESULT res)
        {
            if (res != RESULT.OK)
                throw new Exception(res.ToString());
        }

        /// <summary>
        /// Both map subscriptions are removed because CurrentSettings was captured at construction
        /// and may not be the object Output holds now. The timer is stopped before Close, and a
        /// tick already in progress finishes under updateLock first. The apartment is shut down in
        /// the finally block even if Close throws.
        /// </summary>
        public void Dispose()
        {
            Logging.Current.Info("Disposing FMOD output for " + Output.Name);
            Output.GlobalChannelsSettingsEx.MapChanged -= GlobalChannelsSettingsEx_MapChanged;
            CurrentSettings.MapChanged -= GlobalChannelsSettingsEx_MapChanged;
            Output.ModeChanged -= Output_ModeChanged;
            Output.ChannelRoutingChanged -= Output_ChannelRoutingChanged;
            Output.FilterChanged -= Output_FilterChanged;
            updatetimer.Stop();
            try
            {
                RunOnRequiredApartment(Close);
            }
            finally
            {
                StopAsioApartment();
            }
            Output.IsConnected = false;
            UpdateOutputStatus();
        }

        /// <summary>
        /// Marshals synchronously onto the ASIO thread when this is an ASIO output and the caller
        /// is on another thread. Otherwise, including once that dispatcher has begun shutting down,
        /// the action runs inline on the caller's thread.
        /// </summary>
        private void RunOnRequiredApartment(Action action)
        {
            if (Output.IsAsio && asioDispatcher != null && !asioDispatcher.HasShutdownStarted && !asioDispatcher.CheckAccess())
            {
                asioDispatcher.Invoke(action);
                return;
            }

            action();
        }

        /// <summary>
        /// Creates an STA thread with its own dispatcher loop. The caller blocks until that thread
        /// has stored its dispatcher, so asioDispatcher is set before Configure runs. The ready
        /// event is disposed afterwards, so this can run only once per instance.
        /// </summary>
        private void StartAsioApartment()
        {
            if (Output.IsAsio == false)
                return;

            asioThread = new Thread(() =>
            {
                asioDispatcher = Dispatcher.CurrentDispatcher;
                asioDispatcherReady.Set();
                Dispatcher.Run();
            })
            {
                IsBackground = true,
                Name = "FMOD ASIO - " + Output.Name
            };
            asioThread.SetApartmentState(ApartmentState.STA);
            asioThread.Start();
            asioDispatcherReady.Wait();
            asioDispatcherReady.Dispose();
        }

        /// <summary>
        /// Shuts the loop down at Send priority and waits up to 2 s for the thread. The wait is
        /// skipped when called from the ASIO thread itself, where Join would block on itself. A
        /// timeout only logs a warning, and the fields are cleared either way.
        /// </summary>
        private void StopAsioApartment()
        {
            Dispatcher dispatcher = asioDispatcher;
            if (dispatcher == null)
                return;

            if (dispatcher.HasShutdownStarted == false)
                dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
            if (asioThread != null && Thread.CurrentThread != asioThread && asioThread.Join(2000) == false)
                Logging.Current.Warn("FMOD ASIO apartment did not stop within 2 seconds for " + Output.Name);
            asioDispatcher = null;
            asioThread = null;
        }

        /// <summary>
        /// Rebuilds the whole matrix from scratch, so hardware channels without a valid logical
        /// source stay silent. For each of the first min(InterfaceChannelsCount, 8) hardware
        /// channels it puts the routed logical channel's gain, as a percentage divided by 100, in
        /// that row. Example: hardware channel 1 routed to logical channel 0 at gain 50 sets
        /// mixMatrix[8] = 0.5.
        /// </summary>
        public void SetMixLevels()
        {
            Array.Clear(mixMatrix, 0, mixMatrix.Length);

            var minchan = Math.Min(InterfaceChannelsCount, 8);
            for (var c = 0; c < minchan; c++)
            {
                var logicalchannel = Output.GetLogicalChannelForHardwareChannel(c);
                if (logicalchannel < SoftwareChannelsCount)
                {
                    var map = Output.GlobalChannelsSettingsEx.GetMap(logicalchannel);
                    mixMatrix[(8 * c) + logicalchannel] = (float)(map.Gain / 100d);
                }
            }

            var mcg = GetMasterChannelGroup();
            // Passes 8 outputs by 8 inputs with hop 0, so FMOD takes the input count as the row
            // stride matching the layout above.
            Check(mcg.setMixMatrix(mixMatrix, 8, 8, 0));

            EnsureHeadDSPMode();
        }

        internal FMOD.System GetSystem()
        {
            return system;
        }

        internal FMOD.Studio.System GetStudioSystem()
        {
            return studiosystem;
        }

        internal ChannelGroup GetMasterChannelGroup()
        {
            ChannelGroup mcg;
            Check(system.getMasterChannelGroup(out mcg));
            return mcg;
        }

        /// <summary>
        /// Throws KeyNotFoundException for any name other than the three event paths registered by
        /// LoadDescriptions.
        /// </summary>
        internal FMOD.Studio.EventInstance CreateEventInstance(string name)
        {
            var desc = LoadedDescriptions[name];
            FMOD.Studio.EventInstance instance;
            Check(desc.createInstance(out instance));
            return instance;
        }

        /// <summary>
        /// Skips the FMOD call when the volume is unchanged, since SetVolume runs on every
        /// UpdateOutput.
        /// </summary>
        private void SetMasterChannelGroupVolume(float volume)
        {
            if (lastMasterchannelGroupVolume != volume)
            {
                var mcg = GetMasterChannelGroup();
                Check(mcg.setVolume(volume));
                lastMasterchannelGroupVolume = volume;
            }
        }

        /// <summary>
        /// Value is a percentage. When the device volume is controlled and the output is not ASIO,
        /// the Windows endpoint volume is set to value/100 and unmuted, and the FMOD master group
        /// stays at 1. Otherwise the master group itself is set to value/100, e.g. 75 gives 0.75.
        /// </summary>
        public void SetVolume(float value)
        {
            try
            {
                if ((Output != null) && (Output.Available != false))
                {
                    if ((Output.ControlVolume != false) && (Output.IsAsio == false))
                    {
                        // Re-sends the endpoint level at least every 2 s even when unchanged.
                        // lastvolumeset marks when the call was queued, not when the UI thread
                        // applied it.
                        if ((lastVolume != value) || ((DateTime.UtcNow - lastvolumeset).TotalSeconds > 2))
                        {
                            // Runs on the WPF UI dispatcher asynchronously, so its failures are
                            // logged inside the lambda and never reach the outer catch.
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                try
                                {
                                    using (var mmDeviceEnumerator = new MMDeviceEnumerator())
                                    {
                                        var device = mmDeviceEnumerator.GetDevice(Output.OutputId);
                                        if (device != null)
                                        {
                                            device.AudioEndpointVolume.MasterVolumeLevelScalar = (float)(value / 100d);
                                            device.AudioEndpointVolume.Mute = false;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.Current.Error("Unable to set device volume : " + ex.ToString());
                                }
                            });
                            lastvolumeset = DateTime.UtcNow;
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
            // Updated even when setting the volume failed, so a failed value is not retried until
            // it changes or the 2 s window passes.
            lastVolume = value;
        }

        /// <summary>
        /// Runs three passes under updateLock. The first gets or creates a channel for every
        /// mapping that targets an audio output and refreshes its renderer with one shared
        /// timestamp. The second disposes channels whose (effect, map) pair is no longer mapped.
        /// The third updates the channels in mapping order.
        /// </summary>
        public void UpdateOutput(bool gameinrace, double globalGain, List<KeyValuePair<EffectOutput, EffectToChannelsMap>> mappings)
        {
            lock (updateLock)
            {
                if (IsConnected != false)
                {
                    SetVolume((float)globalGain);
                    var orderIndex = 0;
                    var currentbefore = new List<IFModChannel>(mappings.Count);
                    var dirtyOrders = false;
                    var now = DateTime.UtcNow;

                    foreach (var effect in mappings)
                    {
                        // Mappings whose container does not output to audio are skipped and get no
                        // channel.
                        if (!(effect.Key.Container.Output is AudioOutputBase audioOutput))
                            continue;

                        // Reuses the channel stored for this (effect, map) pair, or builds one
                        // through the container output's renderer for this effect.
                        var c = Channels.GetOrAdd(new Tuple<Effects.EffectBase, EffectToChannelsMap>(effect.Key.Effect, effect.Value), () => audioOutput.GetRenderer(effect.Key.Effect, effect.Key.Container).CreateChannel(this, effect.Key, effect.Value), false);
                        c.UpdateRenderer(now);

                        // If any current channel is preemptive, every channel is told in the third
                        // pass that orders are dirty.
                        dirtyOrders |= c.IsPreemptive;
                        currentbefore.Add(c);
                        orderIndex++;
                    }

                    // Iterates a snapshot because entries are removed from Channels inside the
                    // loop.
                    foreach (var channeloutput in Channels.ToList())
                    {
                        if (mappings.Any(i => (i.Key.Effect == channeloutput.Key.Item1) && (i.Value == channeloutput.Key.Item2)) == false)
                        {
                            channeloutput.Value.Dispose();
                            Channels.Remove(channeloutput.Key);
                        }
                    }

                    foreach (var c in currentbefore)
                    {
                        // A channel needing a rebuild is disposed and dropped rather than updated;
                        // its mapping still exists, so the next UpdateOutput call creates a fresh
                        // one.
                        if (c.RequireRebuild() == false)
                        {
                            c.Update(dirtyOrders);
                        }
                        else
                        {
                            c.Dispose();
                            // Finds the key by value, since the pass only kept the channel and not
                            // its key.
                            var key = Channels.First(i => i.Value == c).Key;
                            Channels.Remove(key);
                        }
                    }

                    UpdateMeteringInfo();
                }
            }
        }

        /// <summary>
        /// Clears IsConnected first so timer ticks and UpdateOutput stop touching the system. The
        /// master group is muted before anything is released. If any release step throws, the
        /// remaining steps are skipped and the error is only logged. Status is published in every
        /// case, with isError cleared.
        /// </summary>
        internal void Close()
        {
            lock (updateLock)
            {
                if (IsConnected != false)
                {
                    IsConnected = false;
                    try
                    {
                        GetMasterChannelGroup().setVolume(0);

                        foreach (var channeloutput in Channels)
                            channeloutput.Value.Dispose();
                        ChannelTester?.Dispose();
                        ChannelTester = null;

                        foreach (var bank in LoadedBanks)
                            Check(bank.unload());

                        Check(GetMasterChannelGroup().removeDSP(lowpass));
                        Check(lowpass.release());
                        Check(GetMasterChannelGroup().removeDSP(highpass));
                        Check(highpass.release());
                        Check(studiosystem.release());
                    }
                    catch (Exception e)
                    {
                        Logging.Current.Error(e);
                    }
                }
                IsConnected = false;
                isError = false;
                UpdateOutputStatus();
            }
        }

        /// <summary>
        /// Returns whether the device connected. An existing connection is closed first, then the
        /// studio system, backend, driver, banks and descriptions are set up in that order; each
        /// step needs the previous one. On any exception the error time and flag are recorded and
        /// the studio system is released if valid. Errors from that release are swallowed so the
        /// status update still runs.
        /// </summary>
        internal bool Configure()
        {
            string Id = Output.OutputId;
            var allocationTimer = Stopwatch.StartNew();
            if (IsConnected != false)
                Close();

            isError = false;
            IsConnected = false;
            var systemRate = 0;
            var deviceChannels = 0;
            try
            {
                CreateSystem();
                LogAsioAllocationStage(allocationTimer, "Studio system created");
                GetCoreSystem();
                // Ids prefixed "ASIO:" in any letter case select the ASIO backend; every other id
                // selects WASAPI.
                if (Id.StartsWith("ASIO:", StringComparison.OrdinalIgnoreCase))
                    SetOutput(OUTPUTTYPE.ASIO);
                else
                    SetOutput(OUTPUTTYPE.WASAPI);
                LogAsioAllocationStage(allocationTimer, "output backend selected");

                var driver = FindDriver(Id, out systemRate, out deviceChannels);
                LogAsioAllocationStage(allocationTimer, "driver enumeration completed");
                // FindDriver returns -2 when no driver matched.
                if (driver != -2)
                {
                    DriverChannelsCount = deviceChannels;
                    var requiredChannels = Output.GetRequiredHardwareChannelsCount();
                    // Allocates no more channels than the device has. Example: routing requires 6,
                    // device exposes 2, so 2 are initialized.
                    var channels = Math.Min(requiredChannels, deviceChannels);
                    Logging.Current.Debug($"FMOD output '{Output.Name}': {SoftwareChannelsCount} logical channel(s), " +
                        $"routing requires {requiredChannels} hardware channel(s), " +
                        $"device exposes {deviceChannels}; allocating {channels}");
                    InitDriver(driver, systemRate, channels);
                    LogAsioAllocationStage(allocationTimer, "driver initialized");
                    LoadBanks();
                    LogAsioAllocationStage(allocationTimer, "banks loaded");
                    LoadDescriptions();
                    LogAsioAllocationStage(allocationTimer, "allocation completed");
                }
                else
                {
                    throw new InvalidOperationException($"output '{Output.Name}' not found. FMOD exposed {lastDriverProbeDetails}");
                }
            }
            catch (Exception e)
            {
                LogAsioAllocationStage(allocationTimer, "allocation failed");
                Logging.Current.Error("Can't connect to output " + e.ToString());
                LastErrorDate = DateTime.UtcNow;
                IsConnected = false;
                isError = true;
                try
                {
                    if (studiosystem.isValid())
                        studiosystem.release();
                }
                catch
                {
                }
            }

            UpdateOutputStatus();
            return IsConnected;
        }

        /// <summary>
        /// Timing is only logged for ASIO outputs; for other outputs this does nothing.
        /// </summary>
        private void LogAsioAllocationStage(Stopwatch timer, string stage)
        {
            if (Output.IsAsio == false)
                return;

            Logging.Current.Info($"FMOD ASIO '{Output.Name}': {stage} after {timer.Elapsed.TotalMilliseconds:0} ms");
        }

        private void SetOutput(OUTPUTTYPE outputType)
        {
            Check(system.setOutput(outputType));
        }

        private void GetCoreSystem()
        {
            Check(studiosystem.getCoreSystem(out system));
        }

        private void CreateSystem()
        {
            Check(FMOD.Studio.System.create(out studiosystem));
        }

        /// <summary>
        /// Each bank is loaded with decompressed samples and its sample data is requested.
        /// flushSampleLoading then blocks until all of that sample data is loaded, so events are
        /// playable once Configure returns.
        /// </summary>
        private void LoadBanks()
        {
            LoadBank("ShakeIt/Banks/Master.bank");
            LoadBank("ShakeIt/Banks/Master.strings.bank");
            LoadBank("ShakeIt/Banks/Vehicles.bank");
            Check(studiosystem.flushSampleLoading());
        }

        /// <summary>
        /// Path lookups need the strings bank, which is why this runs after LoadBanks. Only these
        /// three events can later be instantiated.
        /// </summary>
        private void LoadDescriptions()
        {
            LoadDescription("event:/Vehicles/Car Engine 1");
            LoadDescription("event:/Vehicles/Car Engine 2");
            LoadDescription("event:/Vehicles/Car Engine 3");
        }

        private void LoadDescription(string Key)
        {
            FMOD.Studio.EventDescription ed;
            Check(studiosystem.getEvent(Key, out ed));
            LoadedDescriptions.Add(Key, ed);
        }

        private void LoadBank(string filename)
        {
            FMOD.Studio.Bank bank;
            Check(studiosystem.loadBankFile(filename, FMOD.Studio.LOAD_BANK_FLAGS.DECOMPRESS_SAMPLES, out bank));
            LoadedBanks.Add(bank);
            Check(studiosystem.flushCommands());
            Check(bank.loadSampleData());
        }

        /// <summary>
        /// The device-lost callback is registered before initialization. Tester, mix matrix, DSPs
        /// and filters follow in an order where each needs what came before: SetMixLevels needs
        /// headDSP from InitFMODSystem, and SetFiltersParameters needs the DSPs. IsConnected
        /// becomes true only after every step succeeded.
        /// </summary>
        private void InitDriver(int driver, int systemRate, int channels)
        {
            callback = CallBackHandler;
            Check(system.setCallback(callback, SYSTEM_CALLBACK_TYPE.DEVICELOST));
            InitFMODSystem(driver, systemRate, channels);
            InterfaceChannelsCount = channels;
            Output.InterfaceChannels = channels;

            if (allocateTester != false)
            {
                ChannelTester = new FModChannelTester(this, CurrentSettings);
                ChannelTester.InitOutput(this, system);
            }
            SetMixLevels();
            InitDSPs();
            SetFiltersParameters();
            IsConnected = true;
        }

        /// <summary>
        /// Both filters start bypassed and are inserted at index 0 of the master group, so the
        /// highpass, added last, ends up at the head ahead of the lowpass. headDSP still refers to
        /// the DSP captured in InitFMODSystem, not to either filter.
        /// </summary>
        private void InitDSPs()
        {
            Check(system.createDSPByType(DSP_TYPE.LOWPASS, out lowpass));
            Check(lowpass.setBypass(true));
            Check(GetMasterChannelGroup().addDSP(0, lowpass));

            Check(system.createDSPByType(DSP_TYPE.HIGHPASS, out highpass));
            Check(highpass.setBypass(true));
            Check(GetMasterChannelGroup().addDSP(0, highpass));
        }

        /// <summary>
        /// Minimum latency uses 128-sample blocks x2 and any other non-Stable mode uses 256 x3;
        /// Stable keeps FMOD's default buffer. The driver is selected in both branches. Raw speaker
        /// mode is capped at 8 channels to match the 8x8 mix matrix. ASIO outputs pass the
        /// process's main window handle as extra driver data.
        /// </summary>
        private void InitFMODSystem(int driver, int systemRate, int channels)
        {
            if (Output.LatencyMode != AudioLatencyMode.Stable)
            {
                uint blockLength;
                int blockCount;
                if (Output.LatencyMode == AudioLatencyMode.Minimum)
                {
                    blockLength = 128;
                    blockCount = 2;
                }
                else
                {
                    blockLength = 256;
                    blockCount = 3;
                }

                Check(system.setDSPBufferSize(blockLength, blockCount));
                Check(system.setDriver(driver));
            }
            else
                Check(system.setDriver(driver));

            Check(system.setSoftwareFormat(0, SPEAKERMODE.RAW, Math.Min(channels, 8)));
            var extraDriverData = IntPtr.Zero;

            if (Output.IsAsio)
                extraDriverData = Process.GetCurrentProcess().MainWindowHandle;

            Check(studiosystem.initialize(1024, FMOD.Studio.INITFLAGS.NORMAL, INITFLAGS.NORMAL, extraDriverData));
            LogAudioBufferConfiguration();
            Check(GetMasterChannelGroup().getDSP(0, out headDSP));
            headDSP.setMeteringEnabled(true, true);
        }

        /// <summary>
        /// Example at 48000 Hz with 256 x3: block = 256*1000/48000 ≈ 5.33 ms, total ≈ 16 ms,
        /// average mixer latency = 5.33*(3-1.5) ≈ 8 ms.
        /// </summary>
        private void LogAudioBufferConfiguration()
        {
            Check(system.getDSPBufferSize(out var blockLength, out var blockCount));
            Check(system.getSoftwareFormat(out var sampleRate, out var speakerMode, out var softwareChannels));
            var blockDuration = blockLength * 1000 / (double)sampleRate;
            var totalLatency = blockDuration * blockCount;
            var averageMixerLatency = blockDuration * (blockCount - 1.5);
            Logging.Current.Debug($"FMOD output '{Output.Name}': {sampleRate} Hz, {speakerMode} ({softwareChannels} channels), " +
                $"DSP buffer {blockLength} samples x {blockCount}, block {blockDuration:F2} ms, " +
                $"total {totalLatency:F2} ms, estimated average mixer latency {averageMixerLatency:F2} ms");
        }

        /// <summary>
        /// Forces the head DSP into 8-channel raw format so metering and the 8x8 matrix line up;
        /// the FMOD result is not checked.
        /// </summary>
        public void EnsureHeadDSPMode()
        {
            headDSP.setChannelFormat(CHANNELMASK._7POINT1, 8, SPEAKERMODE.RAW);
        }

        /// <summary>
        /// Copies the head DSP's output RMS and peak levels for channels 0 to 7 into
        /// Output.LevelInfos, which must therefore hold at least 8 entries.
        /// </summary>
        private void UpdateMeteringInfo()
        {
            DSP_METERING_INFO inputinfo;
            DSP_METERING_INFO outputinfo;
            Check(headDSP.getMeteringInfo(out inputinfo, out outputinfo));

            for (int c = 0; c < 8; c++)
            {
                Output.LevelInfos[c].RMSLevel = outputinfo.rmslevel[c];
                Output.LevelInfos[c].PeakLevel = outputinfo.peaklevel[c];
            }
        }

        /// <summary>
        /// Matches a driver when deviceId contains its GUID text, ignoring case. For ASIO ids it
        /// also matches when the driver name equals Output.Name. The first match wins and its rate
        /// and channel count are returned. Without a match, -2 is returned and the out values
        /// belong to the last driver probed.
        /// </summary>
        private int FindDriver(string deviceId, out int systemRate, out int channels)
        {
            var found = -2;
            systemRate = 0;
            channels = 0;
            int numDrivers = GetNumDrivers();

            var preferAsioDevices = deviceId.StartsWith("ASIO:", StringComparison.OrdinalIgnoreCase);
            var drivers = new List<string>();

            for (var driver = 0; driver < numDrivers; driver++)
            {
                GetDriversInfos(out systemRate, out channels, driver, out Guid guid, out _, out var name);
                drivers.Add($"'{name}' ({guid:D})");
                if ((deviceId.IndexOf(guid.ToString(), StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (preferAsioDevices && string.Equals(name, Output.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    found = driver;
                    break;
                }
            }

            // Lists only the drivers probed before the match or the end; Configure puts this text
            // in its not-found error.
            lastDriverProbeDetails = drivers.Count == 0
                ? "no drivers"
                : $"{drivers.Count} driver(s): {string.Join(", ", drivers)}";
            return found;
        }

        private string lastDriverProbeDetails = "no drivers";

        private void GetDriversInfos(out int systemRate, out int channels, int id, out Guid guid, out SPEAKERMODE speakerMode, out string name)
        {
            Check(system.getDriverInfo(id, out name, 128, out guid, out systemRate, out speakerMode, out channels));
        }

        private int GetNumDrivers()
        {
            Check(system.getNumDrivers(out var numdrivers));
            return numdrivers;
        }

        /// <summary>
        /// Invalid-handle, channel-stolen and event-not-found errors are ignored; the last one is
        /// logged. Any other error, or a callback without error data, marks the output as errored
        /// and publishes the status. It does not close the output, and always returns OK to FMOD.
        /// </summary>
        private RESULT CallBackHandler(IntPtr systemraw, SYSTEM_CALLBACK_TYPE type, IntPtr commanddata1, IntPtr commanddata2, IntPtr userdata)
        {
            if (commanddata1 != IntPtr.Zero)
            {
                var infos = (ERRORCALLBACK_INFO)Marshal.PtrToStructure(commanddata1, typeof(ERRORCALLBACK_INFO));

                if (infos.result == RESULT.ERR_INVALID_HANDLE)
                {
                    //disable red herring warning panics.
                    return RESULT.OK;
                }

                if (infos.result == RESULT.ERR_CHANNEL_STOLEN)
                {
                    //disable red herring warning panics.
                    return RESULT.OK;
                }

                if (infos.result == RESULT.ERR_EVENT_NOTFOUND)
                {
                    //disable red herring warning panics.
                    Logging.Current.Info("Fmod event not found : " + infos.result.ToString() + " " + type + " " + new StackTrace());
                    return RESULT.OK;
                }
                Logging.Current.Info("Output reset after event : " + infos.functionname + infos.result.ToString() + " " + type + " " + new StackTrace());
            }
            else
            {
                Logging.Current.Info("Output reset after event : " + type + " " + new StackTrace());
            }
            LastErrorDate = DateTime.UtcNow;
            isError = true;
            UpdateOutputStatus();
            return RESULT.OK;
        }

        private void GlobalChannelsSettingsEx_MapChanged(object sender, EventArgs e)
        {
            if (IsConnected != false)
                SetMixLevels();
        }

        private void Output_FilterChanged(object sender, EventArgs e)
        {
            Logging.Current.Debug("Setting filter settings");
            SetFiltersParameters();
        }

        /// <summary>
        /// A rebuild is flagged only when the new routing changes the allocated count min(required,
        /// driver channels); otherwise only the matrix is refreshed. Example: with an 8-channel
        /// driver, required going from 2 to 4 moves the count from 2 to 4 and sets the flag.
        /// </summary>
        private void Output_ChannelRoutingChanged(object sender, EventArgs e)
        {
            if (IsConnected != false)
            {
                if (Math.Min(Output.GetRequiredHardwareChannelsCount(), DriverChannelsCount) != InterfaceChannelsCount)
                    requireRebuild = true;
                else
                    SetMixLevels();
            }
        }

        /// <summary>
        /// Any mode change flags a rebuild, whether connected or not.
        /// </summary>
        private void Output_ModeChanged(object sender, EventArgs e)
        {
            requireRebuild = true;
        }

        public bool RequireRebuild()
        {
            return requireRebuild;
        }

        /// <summary>
        /// A disabled filter is bypassed rather than removed, so toggling it needs no rebuild.
        /// These FMOD results are not checked.
        /// </summary>
        private void SetFiltersParameters()
        {
            lowpass.setParameterFloat((int)DSP_LOWPASS.CUTOFF, Output.LowPassFilter);
            lowpass.setBypass(!Output.UseLowPassFilter);
            highpass.setParameterFloat((int)DSP_HIGHPASS.CUTOFF, Output.HighPassFilter);
            highpass.setBypass(!Output.UseHighPassFilter);
        }

        private void UpdateOutputStatus()
        {
            Output.IsConnected = IsConnected;
            Output.IsError = isError;
            // Idling is always reported as false.
            Output.IsIdling = false;
        }
    }
}
