/*
 * Feeds Farming Simulator telemetry to the game-manager base class from a local named pipe.
 * FarmingSimulatorPipeReader runs five listener tasks on the pipe "SHTelemetry", and each complete
 * JSON message becomes its LastData. Each packet keeps both the typed PacketBase fields and a full
 * key/value map in Telemetry. The manager starts the reader in its constructor, stops it in Exit,
 * and answers each GD_ query from NewData.Raw. Known telemetry keys are loaded from and saved to
 * PluginsData\<game>\TelemetryKeys.json. When a packet carries a key not yet in that set, the file
 * is rewritten and a new data sample is raised, so the extra value becomes exposed.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TaltaZa;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security;
using System.Security.Principal;

namespace GSIReader.FarmingSimulator
{   
    /// <summary>
    /// Empty subclass that ties the shared manager to the Farming Simulator 19 install package; all
    /// behaviour comes from FarmingSimulatorManager.
    /// </summary>
    [GamePakInstallManagerAttribute("_Addons\\GamePlugins\\FarmingSimulator19\\install.pak")]
    public class FarmingSimulatorManager19Manager : FarmingSimulatorManager
    {
    }

    [GamePakInstallManagerAttribute("_Addons\\GamePlugins\\FarmingSimulator22\\install.pak")]
    public class FarmingSimulatorManager22Manager : FarmingSimulatorManager
    {

    }

    public abstract class FarmingSimulatorManager : SimpleGameManagerBase<Packet, FarmingSimulatorPipeReader>
    {
        /// <summary>
        /// Known telemetry key names. This stays null until GetDataSample first runs; after that it
        /// only grows, and each growth is written back to TelemetryKeys.json.
        /// </summary>
        HashSet<string> Keys;

        /// <summary>
        /// The reader is started here rather than in Start, so the pipe listeners run from
        /// construction until Exit calls Stop.
        /// </summary>
        public FarmingSimulatorManager()
        {
            datareader = new FarmingSimulatorPipeReader();
            datareader.Start();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Exit()
        {
            datareader.Stop();
        }

        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new GameReaderCommon.Feedback.FeedbackCapabilities() { Speed = true, RPM = true };
        }

        /// <summary>
        /// Only three labels are produced: reverse driving is checked first, being outside a
        /// vehicle then gives N, and any other state reports gear 1.
        /// </summary>
        protected override string GD_Gear()
        {
            if (NewData.Raw.isReverseDriving) return "R";
            if (!NewData.Raw.IsInVehicle) return "N";
            return "1";          
        }

        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.Speed;
        }

        protected override double GD_Rpms()
        {
            // Reports 0 rpm while the motor is off, whatever Rpm holds.
            return NewData.Raw.IsMotorStarted ? NewData.Raw.Rpm: 0;
        }

        protected override double GD_MaxRpm()
        {
            // Outside a vehicle the packet's MaxRpm is ignored and 2000 is used as the ceiling.
            return NewData.Raw.IsInVehicle? NewData.Raw.MaxRpm : 2000;
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.MotorTemperature;
        }

        /// <summary>
        /// The packet carries no orientation or acceleration, so these overrides return 0 or null
        /// and are marked NotAvailable.
        /// </summary>
        [NotAvailable]
        protected override double GD_OrientationPitch()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OrientationRoll()
        {
            return 0;
        }

        [NotAvailable]
        protected override double GD_OrientationYaw()
        {
            return 0;
        }

        [NotAvailable]
        protected override double? GD_AccelerationSway()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_AccelerationHeave()
        {
            return null;
        }

        [NotAvailable]
        protected override double? GD_AccelerationSurge()
        {
            return null;
        }

        public override int GD_TurnIndicatorLeft()
        {
            return (NewData.Raw.leftTurnIndicator) ? 1 : 0;
        }

        public override int GD_TurnIndicatorRight()
        {
            return (NewData.Raw.rightTurnIndicator) ? 1 : 0;
        }

        protected override double GD_Fuel()
        {
            return NewData.Raw.FuelLevel;
        }

        protected override double GD_MaxFuel()
        {
            return NewData.Raw.FuelCapacity;
        }

        public override Packet GetDataSample()
        {
            // Loads the key set once. An existing Keys is kept; otherwise the JSON file is read,
            // and if that yields null an empty set is used.
            Keys =Keys ?? TaltaZa.JsonExtensions.FromJsonFile<HashSet<string>>("PluginsData\\"+GameName()+"\\TelemetryKeys.json") ?? new HashSet<string>();
            // With no stored keys, the set is seeded from the property names of PacketBase.
            // Serializing a default instance and reading it back as a dictionary gives its 24
            // names, Money through beaconLightsActive, because null properties are still written.
            if (Keys.Count == 0)
            {
                foreach (var kpv in Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(new PacketBase())))
                {
                    Keys.Add(kpv.Key);
                }
            }

            // The sample lists every known key with a null value, so the values exposed from
            // Telemetry match the key set.
            var packet= new Packet();
            foreach (var key in Keys)
            {
                packet.Telemetry.Add(key, null);
            }

            return packet;            
        }

        public override bool IsGameInRace()
        {
            return true;
        }

        protected override Packet GetNewRawData()
        {
            bool updated = false;
            // Adds any key from the latest packet that is not yet known. Keys is only assigned in
            // GetDataSample, so that must have run before this.
            foreach (var key in datareader.LastData.Telemetry.Keys)
            {
                if (!Keys.Contains(key))
                {
                    Keys.Add(key);
                    updated = true;
                }
            }

            // The file is rewritten and a fresh sample raised only when at least one new key was
            // found. For example, a packet with an extra field "X" saves the set with X and
            // republishes a sample that holds X as null.
            if (updated)
            {
                TaltaZa.JsonExtensions.ToJsonFile(Keys, "PluginsData\\" + GameName() + "\\TelemetryKeys.json", false);
                this.RaiseDataSampleChanged(this.GetDataSample());
            }
                // Returns the reader's most recent packet; the same instance comes back until a
                // new message replaces it.
                return datareader.LastData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            // Running means a message arrived within the last 5 seconds. Before any message,
            // LastDataReceived is DateTime.MinValue, so the span is huge and this is false.
            return (DateTime.Now - datareader.LastDataReceived).TotalSeconds < 5;
        }

        protected override void PreParseData()
        {
        }
    }

    public class FarmingSimulatorPipeReader : PipeReader<Packet> 
    {
        /// <summary>
        /// Keeps two views of one message. The base parse fills the typed PacketBase properties,
        /// and a second parse of the same JSON stores every key/value in Telemetry, including keys
        /// that PacketBase lacks.
        /// </summary>
        public override Packet ToObject(string data)
        {
            var packet = base.ToObject(data);
            packet.Telemetry = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
            return packet;
        }
    }
    /// <summary>
    /// Named-pipe server that turns each complete pipe message into a T through ToObject and keeps
    /// only the latest one.
    /// </summary>
    public class PipeReader<T> : IDisposable
    {

        /// <summary>
        /// Holds each listener's current pipe, keyed 0 to 4, so that Stop can dispose them; a
        /// listener replaces its entry whenever it opens a new pipe.
        /// </summary>
        ConcurrentDictionary<int, IDisposable> namedPipeServerStreams = new ConcurrentDictionary<int, IDisposable>();
        bool exit = false;

        public T LastData { get; private set; }

        public DateTime LastDataReceived { get; private set; }

        internal void Stop()
        {
            // exit is set before disposal, so a listener whose pipe call fails afterwards leaves
            // its loop instead of opening another pipe.
            exit = true;
            foreach (var kvp in namedPipeServerStreams)
            {
                kvp.Value?.Dispose();
            }
        }

        public virtual T ToObject(string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }

        public void Start()
        {
            // Five listeners share one pipe name. Each loops: create a pipe instance, wait for a
            // client, read messages until the client disconnects, then start over. Any exception
            // drops the current pipe and restarts the loop.
            for (int i = 0; i <  5; i++)
            {
                // Copy of i, so that each task writes its own slot in namedPipeServerStreams.
                int idx = i;
                Task.Run(() =>
                {

                    while (!exit)
                    {
                        try
                        {
                        NamedPipeServerStream pipeStream = GetPipe();
                            namedPipeServerStreams[idx] = pipeStream;

                        
                        pipeStream.WaitForConnection();

                            while (pipeStream.IsConnected && !exit)
                            {
                                StringBuilder messageBuilder = new StringBuilder();
                                string messageChunk = string.Empty;
                                // A message is read in 128-byte pieces until IsMessageComplete is
                                // true; a 300-byte message takes three reads.
                                byte[] buffer = new byte[128];

                                do
                                {
                                    pipeStream.Read(buffer, 0, buffer.Length);
                                    // The buffer is zeroed after each read, so the first zero byte
                                    // marks where the data ends. A result of -1 keeps all 128
                                    // bytes, 0 skips the piece, and n keeps the first n bytes.
                                    int indexOfNull = Array.IndexOf(buffer, (byte)0);
                                    if (indexOfNull != 0)
                                    {
                                        messageChunk = Encoding.UTF8.GetString(buffer, 0, (indexOfNull > 0 ? indexOfNull : buffer.Length));

                                        messageBuilder.Append(messageChunk);
                                    }
                                    Array.Clear(buffer, 0, buffer.Length);
                                } while (!pipeStream.IsMessageComplete);

                                // A message is parsed only if the client is still connected and
                                // something was read.
                                if (pipeStream.IsConnected && messageBuilder.Length > 0)
                                {
                                    LastData = ToObject(messageBuilder.ToString());
                                    LastDataReceived = DateTime.Now;  
                                }                              
                            }  
                        }
                        catch (Exception) { }
                    }

                });
            }
        }

        private NamedPipeServerStream GetPipe()
        {
            // The current user gets full control and any authenticated user may read and write, so
            // a client running under another account can connect.
            PipeSecurity pipeSecurity = new PipeSecurity();
            pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
               PipeAccessRights.ReadWrite, AccessControlType.Allow));
            // Passing -1 as the instance limit allows any number of "SHTelemetry" instances, which
            // the five listeners need. Message mode is what lets reads detect message ends through
            // IsMessageComplete.
            return new NamedPipeServerStream("SHTelemetry", PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.WriteThrough | PipeOptions.Asynchronous,
                 4096, 4096, pipeSecurity);

            
        }

        public void Dispose()
        {
            this.Stop();
        }
    }
}
