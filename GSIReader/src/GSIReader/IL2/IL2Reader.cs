/*
 * Receives UDP datagrams on one port on a background thread, forwards each raw datagram to the
 * configured targets, and decodes two packet kinds into a working state. Motion packets replace
 * the motion block of that state. Telemetry packets carry a header, a list of indicators and a
 * list of sized events, and these update engines, landing gear, guns, counters and connection
 * fields. When a telemetry packet has been fully applied, the working state is deep-cloned into
 * the public committed state, so readers only see state from complete telemetry packets. Binding
 * is retried inside the receive loop, any exception while parsing replaces the working state with
 * a fresh prepared one, and Dispose stops the loop and closes the socket.
 */
using GameReaderCommon;
using GameReaderCommon.UDP;
using GSIReader.IL2.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace GSIReader.IL2
{
    /// <summary>
    /// Owns one socket, one receive thread and two state objects. The receive thread is the only
    /// code shown that writes LatestData. LatestCommitedData, IsRunning and LastDataReceived are
    /// what the public members expose.
    /// </summary>
    public class IL2Reader : IUDPForward, IDisposable
    {
        /// <summary>
        /// Created once by StartListening. The loop ends on its own once disposedValue is true, and
        /// Dispose only drops this reference.
        /// </summary>
        protected Thread telemCaptureThread;
        /// <summary>
        /// Stays null until InitUdp binds, and is set back to null when binding fails or on
        /// Dispose. The receive loop treats null as not bound yet and sleeps before trying again.
        /// </summary>
        protected UdpClient udpSocket;
        /// <summary>
        /// Read by the receive loop as its stop condition, and by InitUdp so that no new socket is
        /// bound after disposal.
        /// </summary>
        protected bool disposedValue;
        /// <summary>
        /// Port used for every bind attempt. The loop rebinds to this value whenever the socket is
        /// null.
        /// </summary>
        public int port;
        /// <summary>
        /// Gets every datagram as raw bytes before any parsing, so forwarding happens whatever the
        /// packet id and even when parsing later throws.
        /// </summary>
        protected UDPFordarder forwarder = new UDPFordarder();

        // state
        private UDPChecker checker = new UDPChecker();
        /// <summary>
        /// Working state that the receive thread changes field by field while it parses a packet.
        /// It is replaced with a fresh prepared state when parsing throws.
        /// </summary>
        private IL2State LatestData { get; set; } = new IL2State().Prepare();
        /// <summary>
        /// Snapshot published by deep clone at the end of each telemetry packet, so it never holds
        /// a half-applied telemetry packet. Motion packets change only LatestData, so their values
        /// reach this snapshot with the next committed telemetry packet.
        /// </summary>
        public IL2State LatestCommitedData { get; set; } = new IL2State().Prepare();
        /// <summary>
        /// Overwritten by each Receive call with the datagram's source. Starting as Any:0 means
        /// datagrams are accepted from any sender.
        /// </summary>
        protected IPEndPoint senderIP = new IPEndPoint(IPAddress.Any, 0);

        /// <summary>
        /// Binds and starts the receive thread immediately, and any exception is swallowed. A
        /// failed bind leaves the socket null and the loop keeps retrying, so the reader can be
        /// constructed before the port is free.
        /// </summary>
        public IL2Reader(int port = 20777)
        {
            try
            {
                this.port = port;
                InitUdp(port);
                StartListening();
            } catch { }
        }

        /// <summary>
        /// Passes straight through to the forwarder, so setting this list changes where later
        /// datagrams are copied.
        /// </summary>
        public List<IPEndPoint> UDPForwardTargets { get => forwarder.ForwardTargets; set => forwarder.ForwardTargets = value; }
        /// <summary>
        /// Binds only when no socket exists, the reader is not disposed and the port is not
        /// reported busy. Otherwise it does nothing, which lets the loop call it on every pass.
        /// </summary>
        protected void InitUdp(int port)
        {
            try
            {
                if (udpSocket == null && !disposedValue && !checker.IsBusy(port))
                {
                    udpSocket = new UdpClient();
                    // Address reuse is set before Bind because options that affect binding must be
                    // in place when Bind runs. Together with ExclusiveAddressUse false, it lets
                    // other sockets share the port.
                    udpSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udpSocket.ExclusiveAddressUse = false;
                    // IPAddress.Any binds on all local interfaces.
                    var ip = new IPEndPoint(IPAddress.Any, port);
                    udpSocket.Client.Bind(ip);
                }

            }
            catch
            {
                // A bind failure leaves no half-built socket behind, so the next loop pass starts
                // again from scratch.
                udpSocket = null;
            }
        }

        /// <summary>
        /// True only when the committed snapshot reports itself complete and a packet of either
        /// kind arrived within the last 2 seconds. For example, with the last packet at 10.0 s, the
        /// result is true at 11.5 s and false at 12.1 s.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return LatestCommitedData.IsComplete() && (DateTime.UtcNow - LastDataReceived).TotalSeconds < 2;
            }
        }

        /// <summary>
        /// Starts the thread at most once. A second call sees the existing thread and returns.
        /// </summary>
        protected void StartListening()
        {
            if (telemCaptureThread == null)
            {
                telemCaptureThread = new Thread(FetchDataInternal);
                // A background thread does not keep the process alive, so the blocking Receive
                // cannot hold the application open when it exits.
                telemCaptureThread.IsBackground = true;
                telemCaptureThread.Start();
            }
        }

        /// <summary>
        /// Set in UTC after a motion packet is stored or a telemetry packet is committed. IsRunning
        /// compares it against UtcNow.
        /// </summary>
        public DateTime LastDataReceived { get; protected set; }

        /// <summary>
        /// Each pass makes sure a socket exists, blocks for one datagram, forwards it, reads the
        /// first four bytes as a packet id and then decodes. A datagram is handled to the end
        /// before the next Receive, so datagrams never overlap in LatestData.
        /// </summary>
        private void FetchDataInternal()
        {

            while (!disposedValue)
            {
                // Called on every pass so that a missing or failed bind is retried without
                // restarting the thread.
                InitUdp(port);
                if (udpSocket != null)
                {
                    try
                    {
                        // A timeout of 0 makes Receive wait without limit. The wait ends when a
                        // datagram arrives, or when the socket is closed, which throws and is
                        // caught below.
                        udpSocket.Client.ReceiveTimeout = 0;
                        var bytes = udpSocket.Receive(ref senderIP);
                        // The id is the first four bytes, read in the machine's byte order. A
                        // datagram shorter than four bytes throws here and falls into the general
                        // catch.
                        var requestData = BitConverter.ToUInt32(bytes, 0);
                        forwarder.Forward(bytes);

                        // One of the two recognised packet ids. A datagram with any other id is
                        // still forwarded but changes no state.
                        if (requestData == 1229717760u)
                        {
                            // The whole datagram is mapped onto the motion structure, and the
                            // committed snapshot is not touched on this path.
                            LatestData.MotionOutput = PacketUtilities.ConvertToPacket<MotionOutput>(bytes);
                            LastDataReceived = DateTime.UtcNow;
                        }
                        else if (requestData == 1409286401u)
                        {
                            using (var m = new MemoryStream(bytes))
                            {
                                using (var reader = new BinaryReader(m))
                                {
                                    // After the id, the header holds size, tick and indicator
                                    // count, read in that order.
                                    reader.ReadUInt32();  // skip msgID
                                    var telemetry = new Telemetry();
                                    telemetry = new Telemetry()
                                    {
                                        size = reader.ReadUInt16(),
                                        tick = reader.ReadUInt32(),
                                        numOfIndicators = reader.ReadByte()
                                    };

                                    // Stops after the announced count or when the buffer is used
                                    // up, whichever comes first, so a count larger than the data
                                    // does not make the loop test read past the end.
                                    for (int indIdx = 0; indIdx < telemetry.numOfIndicators && reader.BaseStream.Position != reader.BaseStream.Length; indIdx++)
                                    {
                                        // Each indicator is a 2-byte id, a 1-byte value count and
                                        // that many 4-byte floats. For example, a count of 2 uses
                                        // 3 + 8 = 11 bytes.
                                        var indicator = new SIndicator(IndicatorID.UNKNOWN)
                                        {
                                            id = reader.ReadUInt16().ToIndicatorID(),
                                            numOfValues = reader.ReadByte(),
                                        };

                                        indicator.values = new float[indicator.numOfValues];

                                        for (int valIdx = 0; valIdx < indicator.numOfValues; valIdx++)
                                        {
                                            indicator.values[valIdx] = reader.ReadSingle();
                                        }

                                        // Per-unit indicators write value i to unit i, up to the
                                        // smaller of the value count and the array length, and
                                        // then mark units beyond the value count as not installed.
                                        // Scalar indicators read only fixed positions in values.
                                        switch (indicator.id)
                                        {
                                            case IndicatorID.ENG_MP:
                                                {
                                                    for (int i = 0; i < indicator.values.Length && i < LatestData.Engines.Length; i++)
                                                    {
                                                        LatestData.Engines[i].ManifoldPressure = indicator.values[i];
                                                        LatestData.Engines[i].IsInstalled = true;
                                                    }

                                                    // For example, 2 values against 4 engine slots
                                                    // leaves slots 0 and 1 installed and clears slots 2
                                                    // and 3.
                                                    ResetMotorsOverflow(indicator);
                                                }
                                                break;

                                            case IndicatorID.ENG_RPM:
                                                {
                                                    for (int i = 0; i < indicator.values.Length && i < LatestData.Engines.Length; i++)
                                                    {
                                                        LatestData.Engines[i].RPM = indicator.values[i];
                                                        LatestData.Engines[i].IsInstalled = true;
                                                    }

                                                    ResetMotorsOverflow(indicator);
                                                }
                                                break;

                                            case IndicatorID.ENG_SHAKE_FRQ:
                                                {
                                                    for (int i = 0; i < indicator.values.Length && i < LatestData.Engines.Length; i++)
                                                    {
                                                        LatestData.Engines[i].ShakeFrequency = indicator.values[i];
                                                        LatestData.Engines[i].IsInstalled = true;
                                                    }

                                                    ResetMotorsOverflow(indicator);
                                                }
                                                break;

                                            case IndicatorID.ENG_SHAKE_AMP:
                                                {
                                                    for (int i = 0; i < indicator.values.Length && i < LatestData.Engines.Length; i++)
                                                    {
                                                        LatestData.Engines[i].ShakeAmplitude = indicator.values[i];
                                                        LatestData.Engines[i].IsInstalled = true;
                                                    }

                                                    ResetMotorsOverflow(indicator);
                                                }
                                                break;

                                            case IndicatorID.LGEARS_STATE:
                                                {
                                                    for (int i = 0; i < indicator.values.Length && i < LatestData.LandingGears.Length; i++)
                                                    {
                                                        LatestData.LandingGears[i].Extraction = indicator.values[i];
                                                        LatestData.LandingGears[i].IsInstalled = true;
                                                    }

                                                    ResetLandingGearsOverflow(indicator);
                                                }
                                                break;

                                            case IndicatorID.LGEARS_PRESS:
                                                {
                                                    for (int i = 0; i < indicator.values.Length && i < LatestData.LandingGears.Length; i++)
                                                    {
                                                        // A velocity is computed only when an earlier tick
                                                        // exists and is older than the current one. On the
                                                        // first update, where the stored tick is 0, or on a
                                                        // repeated or older tick, only the pressure is
                                                        // stored.
                                                        if (LatestData.LandingGears[i].LastPressureUpdateTick > 0 
                                                            && LatestData.LandingGears[i].LastPressureUpdateTick < telemetry.tick)
                                                        {
                                                            // The tick difference is divided by 50. For example,
                                                            // a last update at tick 100 and a current tick of
                                                            // 150 give deltaTime 1.0, and pressure going from
                                                            // 2.0 to 3.0 then gives Velocity 1.0.
                                                            var deltaTime = (telemetry.tick - LatestData.LandingGears[i].LastPressureUpdateTick) * 1.0 / 50.0;
                                                            LatestData.LandingGears[i].Velocity = (float)((indicator.values[i] - LatestData.LandingGears[i].Pressure) / deltaTime);
                                                        }

                                                        // Stored after the velocity step so that the next
                                                        // packet measures its change against this pressure
                                                        // and tick.
                                                        LatestData.LandingGears[i].LastPressureUpdateTick = telemetry.tick;
                                                        LatestData.LandingGears[i].Pressure = indicator.values[i];
                                                        LatestData.LandingGears[i].IsInstalled = true;
                                                    }

                                                    ResetLandingGearsOverflow(indicator);
                                                }
                                                break;

                                            case IndicatorID.EAS:
                                                // Scalar indicators take only the first value and
                                                // need at least one value present.
                                                LatestData.EAS = indicator.values[0];
                                                break;

                                            case IndicatorID.AOA:
                                                LatestData.AOA = indicator.values[0];
                                                break;

                                            case IndicatorID.COCKPIT_SHAKE:
                                                LatestData.CockpitShakeFrequency = indicator.values[0];
                                                // Needs at least two values, with frequency first
                                                // and amplitude second.
                                                LatestData.CockpitShakeAmplitude = indicator.values[1];
                                                break;

                                            case IndicatorID.AGL:
                                                LatestData.AltitudeAboveGround = indicator.values[0];
                                                break;

                                            case IndicatorID.FLAPS:
                                                LatestData.FlapsExtraction = indicator.values[0];
                                                break;

                                            case IndicatorID.AIR_BRAKES:
                                                LatestData.AirBrakes = indicator.values[0];
                                                break;

                                            case IndicatorID.UNKNOWN:
                                                // Stops in the debugger only when one is attached.
                                                // In normal runs, the unknown indicator is simply
                                                // recorded.
                                                if (System.Diagnostics.Debugger.IsAttached)
                                                    System.Diagnostics.Debugger.Break();
                                                break;

                                        }
                                        // Every indicator, known or unknown, is kept in the
                                        // packet's list after its values have been applied.
                                        telemetry.indicators.Add(indicator);
                                    }

                                    // The event count follows directly after the last indicator.
                                    telemetry.numOfEvents = reader.ReadByte();
                                    for (int evtIdx = 0; evtIdx < telemetry.numOfEvents && reader.BaseStream.Position != reader.BaseStream.Length; evtIdx++)
                                    {
                                        var evtID = reader.ReadUInt16().ToEventID();
                                        // evtSize is the payload length. After each case the
                                        // stream is moved to the end of the payload, so the next
                                        // event lines up whatever the case itself read.
                                        var evtSize = reader.ReadByte();
                                        // Position of the first payload byte. It is combined with
                                        // evtSize to jump to the next event.
                                        var evtStart = reader.BaseStream.Position;
                                        switch (evtID)
                                        {                                       
                                            case EventID.SET_FOCUS:
                                                {
                                                    var evt = new SEventSetFocus()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    try
                                                    {
                                                        // ReadString expects a 7-bit encoded length prefix.
                                                        // If it fails, the name becomes empty instead of
                                                        // aborting the packet, and the position is realigned
                                                        // after the switch.
                                                        evt.data = reader.ReadString().Trim('\0');
                                                    } catch (Exception)
                                                    {
                                                        evt.data = "";
                                                    }

                                                    telemetry.events.Add(evt);

                                                    // Only a change of name triggers FocusChanged. It
                                                    // runs while FocusedObject still holds the previous
                                                    // name.
                                                    if (LatestData.FocusedObject != evt.data)
                                                    {
                                                        LatestData.FocusChanged();
                                                        LatestData.FocusedObject = evt.data;
                                                    }
                                                }
                                                break;

                                            case EventID.SETUP_ENG:
                                                {
                                                    var evt = new SEventSetupEngine()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    // The payload is index, id, three position floats
                                                    // and maximum RPM, in that order.
                                                    evt.data.nIndex = reader.ReadInt16();
                                                    evt.data.nID = reader.ReadInt16();
                                                    evt.data.afPos[0] = reader.ReadSingle();
                                                    evt.data.afPos[1] = reader.ReadSingle();
                                                    evt.data.afPos[2] = reader.ReadSingle();
                                                    evt.data.fMaxRPM = reader.ReadSingle();

                                                    telemetry.events.Add(evt);

                                                    // The engine slot is chosen by nID, not by nIndex.
                                                    var engine = LatestData.Engines[evt.data.nID];
                                                    engine.MaxRPM = evt.data.fMaxRPM;
                                                    engine.LocalEnginePosition = evt.data.afPos;

                                                }
                                                break;

                                            case EventID.SETUP_GUN:
                                                {
                                                    var evt = new SEventSetupGun()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    evt.data.nIndex = reader.ReadInt16();
                                                    evt.data.afPos[0] = reader.ReadSingle();
                                                    evt.data.afPos[1] = reader.ReadSingle();
                                                    evt.data.afPos[2] = reader.ReadSingle();
                                                    evt.data.fProjectileMass = reader.ReadSingle();
                                                    evt.data.fShootVelocity = reader.ReadSingle();

                                                    telemetry.events.Add(evt);

                                                    // The gun slot is chosen by nIndex, and indexes at
                                                    // or past the array length are ignored.
                                                    if (evt.data.nIndex < LatestData.GunInfos.Length)
                                                    {
                                                        LatestData.GunInfos[evt.data.nIndex].AFPosition = evt.data.afPos;
                                                        LatestData.GunInfos[evt.data.nIndex].ProjectileMass = evt.data.fProjectileMass;
                                                        LatestData.GunInfos[evt.data.nIndex].ShootVelocity = evt.data.fShootVelocity;
                                                    }
                                                }
                                                break;

                                            case EventID.SETUP_LGEAR:
                                                {
                                                    var evt = new SEventSetupLandingGear()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    evt.data.nIndex = reader.ReadInt16();
                                                    evt.data.nID = reader.ReadInt16();
                                                    evt.data.afPos[0] = reader.ReadSingle();
                                                    evt.data.afPos[1] = reader.ReadSingle();
                                                    evt.data.afPos[2] = reader.ReadSingle();

                                                    telemetry.events.Add(evt);

                                                    // The landing-gear slot is chosen by nID, and the
                                                    // position is the only field stored from this event.
                                                    if (evt.data.nID < LatestData.LandingGears.Length)
                                                    {
                                                        LatestData.LandingGears[evt.data.nID].AFPosition = evt.data.afPos;
                                                    }
                                                }
                                                break;

                                            case EventID.DROP_BOMB:
                                                {
                                                    var evt = new SEventDropBomb()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    evt.data.afPos[0] = reader.ReadSingle();
                                                    evt.data.afPos[1] = reader.ReadSingle();
                                                    evt.data.afPos[2] = reader.ReadSingle();
                                                    evt.data.fMass = reader.ReadSingle();
                                                    evt.data.uFlags = reader.ReadUInt16();

                                                    telemetry.events.Add(evt);

                                                    // Incrementing the counter and storing the tick
                                                    // marks each new drop, even when mass and position
                                                    // repeat an earlier one.
                                                    LatestData.BombDrops.FireCounter++;
                                                    LatestData.BombDrops.LastFireTicks = telemetry.tick;

                                                    LatestData.BombDrops.LastLaunchEventMass = evt.data.fMass;
                                                    LatestData.BombDrops.LastLaunchEventAFPosition = evt.data.afPos;
                                                    LatestData.BombDrops.LastLaunchEventFlags = evt.data.uFlags;
                                                }
                                                break;

                                            case EventID.ROCKET_LAUNCH:
                                                {
                                                    var evt = new SEventRocketLaunch()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    evt.data.afPos[0] = reader.ReadSingle();
                                                    evt.data.afPos[1] = reader.ReadSingle();
                                                    evt.data.afPos[2] = reader.ReadSingle();
                                                    evt.data.fMass = reader.ReadSingle();
                                                    evt.data.uFlags = reader.ReadUInt16();

                                                    telemetry.events.Add(evt);

                                                    // Same bookkeeping as bomb drops, kept in a separate
                                                    // record.
                                                    LatestData.RocketLanches.FireCounter++;
                                                    LatestData.RocketLanches.LastFireTicks = telemetry.tick;

                                                    LatestData.RocketLanches.LastLaunchEventMass = evt.data.fMass;
                                                    LatestData.RocketLanches.LastLaunchEventAFPosition = evt.data.afPos;
                                                    LatestData.RocketLanches.LastLaunchEventFlags = evt.data.uFlags;
                                                }
                                                break;

                                            case EventID.HIT:
                                                {
                                                    var evt = new SEventHit()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    evt.data.afPos[0] = reader.ReadSingle();
                                                    evt.data.afPos[1] = reader.ReadSingle();
                                                    evt.data.afPos[2] = reader.ReadSingle();
                                                    evt.data.afHitF[0] = reader.ReadSingle();
                                                    evt.data.afHitF[1] = reader.ReadSingle();
                                                    evt.data.afHitF[2] = reader.ReadSingle();

                                                    telemetry.events.Add(evt);

                                                    // Hit and damage events share a layout of position
                                                    // followed by force, and each updates its own
                                                    // record.
                                                    LatestData.Hits.HitCounter++;
                                                    LatestData.Hits.LastHitEventTicks = telemetry.tick;

                                                    LatestData.Hits.LastHitPosition = evt.data.afPos;
                                                    LatestData.Hits.LastHitForce = evt.data.afHitF;
                                                }
                                                break;

                                            case EventID.DAMAGE:
                                                {
                                                    var evt = new SEventDamage()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    evt.data.afPos[0] = reader.ReadSingle();
                                                    evt.data.afPos[1] = reader.ReadSingle();
                                                    evt.data.afPos[2] = reader.ReadSingle();
                                                    evt.data.afHitF[0] = reader.ReadSingle();
                                                    evt.data.afHitF[1] = reader.ReadSingle();
                                                    evt.data.afHitF[2] = reader.ReadSingle();

                                                    telemetry.events.Add(evt);

                                                    LatestData.Damages.HitCounter++;
                                                    LatestData.Damages.LastHitEventTicks = telemetry.tick;

                                                    LatestData.Damages.LastHitPosition = evt.data.afPos;
                                                    LatestData.Damages.LastHitForce = evt.data.afHitF;
                                                }
                                                break;

                                            case EventID.EXPLOSION:
                                                {
                                                    var evt = new SEventExplosion()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    evt.data.afPos[0] = reader.ReadSingle();
                                                    evt.data.afPos[1] = reader.ReadSingle();
                                                    evt.data.afPos[2] = reader.ReadSingle();

                                                    // Explosions are only added to the packet's event
                                                    // list, and no state field changes.
                                                    evt.data.fExpRad = reader.ReadSingle();

                                                    telemetry.events.Add(evt);
                                                }
                                                break;

                                            // The whole payload is one byte, the index of the gun
                                            // that fired.
                                            case EventID.GUN_FIRE:
                                                {
                                                    var evt = new SEventGunFire()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                        data = reader.ReadByte(),
                                                    };

                                                    telemetry.events.Add(evt);

                                                    // Only indexes inside the gun array count a shot and
                                                    // update its tick.
                                                    if (evt.data < LatestData.GunInfos.Length)
                                                    {
                                                        LatestData.GunInfos[evt.data].FireCounter++;
                                                        LatestData.GunInfos[evt.data].LastFireTicks = telemetry.tick;
                                                    }
                                                }
                                                break;

                                            // Connection related
                                            case EventID.SRV_ADDR:
                                                {
                                                    var evt = new SEventServerAddress()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    // Unlike the other string events, this one has a
                                                    // one-byte length followed by that many ASCII bytes.
                                                    // For example, a length of 14 reads 14 bytes.
                                                    var chatSize = reader.ReadByte();
                                                    var chars = reader.ReadBytes(chatSize);

                                                    evt.data = Encoding.ASCII.GetString(chars);

                                                    telemetry.events.Add(evt);

                                                    LatestData.GameServerAddress = evt.data;
                                                }
                                                break;

                                            case EventID.SRV_TITLE:
                                                {
                                                    var evt = new SEventServerTitle()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    // Read as a length-prefixed string, with NUL
                                                    // characters trimmed from both ends.
                                                    evt.data = reader.ReadString().Trim('\0');

                                                    telemetry.events.Add(evt);

                                                    LatestData.GameServerTitle = evt.data;
                                                }
                                                break;

                                            case EventID.SRS_ADDR:
                                                {
                                                    var evt = new SEventSRSAddress()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    evt.data = reader.ReadString().Trim('\0');

                                                    telemetry.events.Add(evt);

                                                    LatestData.SRSServerAddress = evt.data;
                                                }
                                                break;

                                            case EventID.CLIENT_DAT:
                                                {
                                                    var evt = new SEventClientData()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    // Client data is parsed only into the event, and no
                                                    // state field is updated.
                                                    evt.data.nClientID = reader.ReadInt32();
                                                    evt.data.nServerClientID = reader.ReadInt32();
                                                    evt.data.sPlayerName = reader.ReadChars(32);

                                                    telemetry.events.Add(evt);
                                                }
                                                break;

                                            case EventID.CTRL_DAT:
                                                {
                                                    var evt = new SEventControlledData()
                                                    {
                                                        id = evtID,
                                                        size = evtSize,
                                                    };

                                                    // Like client data, this is only recorded in the
                                                    // packet's event list.
                                                    evt.data.nParentClientID = reader.ReadInt32();
                                                    evt.data.nCoalitionID = reader.ReadInt16();

                                                    telemetry.events.Add(evt);
                                                }
                                                break;
                                        }
                                        reader.BaseStream.Position = evtStart + evtSize;
                                    }

                                    // Commits only after every indicator and event of this packet
                                    // has been applied, so the clone reflects one whole packet.
                                    this.LatestCommitedData = this.LatestData.DeepClone();
                                    LastDataReceived = DateTime.UtcNow;
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Ends the loop instead of retrying when the thread is aborted.
                        break;
                    }
                    catch (Exception)
                    {
                        // Any other failure, including the socket being closed by Dispose,
                        // discards the working state while the committed snapshot keeps its last
                        // value. The loop then checks disposedValue to decide whether to continue.
                        ResetLatestData();
                    }
                } else
                {
                    // With no socket bound, waits one second before the next bind attempt.
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Clears the installed flag on every engine slot at or beyond the indicator's value count.
        /// When the value count already covers the array, it does nothing.
        /// </summary>
        private void ResetMotorsOverflow(SIndicator ind)
        {
            for (int i = ind.values.Length; i < LatestData.Engines.Length; i++)
            {
                LatestData.Engines[i].IsInstalled = false;
            }
        }

        /// <summary>
        /// Same rule as ResetMotorsOverflow, applied to the landing-gear slots.
        /// </summary>
        private void ResetLandingGearsOverflow(SIndicator ind)
        {
            for (int i = ind.values.Length; i < LatestData.LandingGears.Length; i++)
            {
                LatestData.LandingGears[i].IsInstalled = false;
            }
        }

        /// <summary>
        /// Builds a new prepared state rather than clearing fields, so nothing from the failed
        /// packet survives. LatestCommitedData is left as it was.
        /// </summary>
        private void ResetLatestData()
        {
            LatestData = new IL2State().Prepare();
        }

        /// <summary>
        /// Sets the disposed flag first so that the loop and InitUdp stop, then closes the socket,
        /// which also ends a blocking Receive. Errors from Close are ignored, and later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
                if (disposing)
                {
                    if (telemCaptureThread != null)
                    {
                        telemCaptureThread = null;
                    }

                    if (udpSocket != null)
                    {
                        try
                        {
                            udpSocket.Close();
                        }
                        catch { }
                        udpSocket = null;
                    }
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs the full cleanup path with disposing set to true.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
