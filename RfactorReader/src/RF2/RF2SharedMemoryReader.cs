using System;
using CrewChiefV4.rFactor2_V2.rFactor2Data;
using CrewChiefV4.rFactor2_V2.sharedMemoryReaders;
using GameReaderCommon;
using RfactorReader;
using static CrewChiefV4.rFactor2.rFactor2Constants;

namespace CrewChiefV4.rFactor2_V2
{
    /// <summary>
    /// Reads the buffers that the rFactor 2 shared memory map plugin publishes (also used by Le Mans
    /// Ultimate). Each ReadGameData returns an RF2StructWrapper with one snapshot of every buffer.
    /// </summary>
    public class RF2SharedMemoryReader : GameDataReader, IDisposable
    {
        private readonly MappedBuffer<rF2Telemetry> telemetryBuffer = new MappedBuffer<rF2Telemetry>(MM_TELEMETRY_FILE_NAME);
        private readonly MappedBuffer<rF2Scoring> scoringBuffer = new MappedBuffer<rF2Scoring>(MM_SCORING_FILE_NAME);
        private readonly MappedBuffer<rF2Rules> rulesBuffer = new MappedBuffer<rF2Rules>(MM_RULES_FILE_NAME);
        private readonly MappedBuffer<rF2ForceFeedback> forceFeedbackBuffer = new MappedBuffer<rF2ForceFeedback>(MM_FORCE_FEEDBACK_FILE_NAME);
        private readonly MappedBuffer<rF2Graphics> graphicsBuffer = new MappedBuffer<rF2Graphics>(MM_GRAPHICS_FILE_NAME);
        private readonly MappedBuffer<rF2Extended> extendedBuffer = new MappedBuffer<rF2Extended>(MM_EXTENDED_FILE_NAME);
        private bool initialised;

        public class RF2StructWrapper
        {
            public rF2Telemetry telemetry;
            public rF2Scoring scoring;
            public rF2Rules rules;
            public rF2ForceFeedback forceFeedback;
            public rF2Graphics graphics;
            public rF2Extended extended;
        }

        /// <summary>
        /// Telemetry, scoring and extended are required; rules, force feedback and graphics are
        /// read when the plugin publishes them.
        /// </summary>
        protected override bool InitialiseInternal()
        {
            lock (this)
            {
                if (!initialised)
                {
                    // The && stops at the first buffer that fails to open. Disconnect then closes
                    // the ones that did open, so a retry starts from a clean state.
                    initialised = telemetryBuffer.Connect() && scoringBuffer.Connect() && extendedBuffer.Connect();
                    if (initialised)
                    {
                        // Results ignored: these three are optional and are retried on each
                        // non-spotter read.
                        rulesBuffer.Connect();
                        forceFeedbackBuffer.Connect();
                        graphicsBuffer.Connect();
                    }
                    else
                    {
                        Disconnect();
                    }
                }
                return initialised;
            }
        }

        /// <summary>
        /// Throws GameDataReadException while the buffers can't be opened, and
        /// GameDataCorruptionException when telemetry or scoring was caught mid-write (its begin and
        /// end versions differ).
        /// </summary>
        public override object ReadGameData(bool forSpotter)
        {
            lock (this)
            {
                // An earlier failure left initialised false, so every read tries to connect again
                // until the required buffers exist.
                if (!initialised && !InitialiseInternal())
                {
                    throw new GameDataReadException("Failed to initialise rFactor 2 shared memory");
                }
                // Only telemetry and scoring are checked for a torn copy. Extended and the
                // optional buffers are read afterwards without a version check.
                var telemetry = telemetryBuffer.GetMappedData();
                var scoring = scoringBuffer.GetMappedData();
                // The whole snapshot is rejected, so a caller never gets a half-updated telemetry
                // or scoring block and simply reads again.
                if (telemetry.mVersionUpdateBegin != telemetry.mVersionUpdateEnd || scoring.mVersionUpdateBegin != scoring.mVersionUpdateEnd)
                {
                    throw new GameDataCorruptionException();
                }
                var wrapper = new RF2StructWrapper()
                {
                    telemetry = telemetry,
                    scoring = scoring,
                    extended = extendedBuffer.GetMappedData(),
                };
                // Spotter reads skip the optional buffers to keep each poll small. Those wrapper
                // fields then stay at their default values.
                if (!forSpotter)
                {
                    // Connect returns at once when already open, so calling it here costs little
                    // and picks up a buffer the plugin creates later.
                    wrapper.rules = rulesBuffer.Connect() ? rulesBuffer.GetMappedData() : SharedMemoryHelper.CreateZeroInitialized<rF2Rules>();
                    wrapper.forceFeedback = forceFeedbackBuffer.Connect() ? forceFeedbackBuffer.GetMappedData() : default(rF2ForceFeedback);
                    wrapper.graphics = graphicsBuffer.Connect() ? graphicsBuffer.GetMappedData() : SharedMemoryHelper.CreateZeroInitialized<rF2Graphics>();
                }
                return wrapper;
            }
        }

        /// <summary>
        /// Takes no lock itself. It is called only from code that already holds it.
        /// </summary>
        private void Disconnect()
        {
            telemetryBuffer.Disconnect();
            scoringBuffer.Disconnect();
            rulesBuffer.Disconnect();
            forceFeedbackBuffer.Disconnect();
            graphicsBuffer.Disconnect();
            extendedBuffer.Disconnect();
            initialised = false;
        }

        public override void Dispose()
        {
            lock (this)
            {
                Disconnect();
            }
        }
    }
}
