using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using CrewChiefV4.rFactor1;
using CrewChiefV4.rFactor2_V2;
using CrewChiefV4.rFactor2_V2.rFactor2Data;
using CrewChiefV4.rFactor2_V2.sharedMemoryReaders;
using GameReaderCommon;
using RfactorReader;
using rFactor1Data;
using Xunit;

namespace SimHub.Tests.RfactorReader
{
    /// <summary>
    /// The test stands in for the game: it publishes the named shared-memory blocks and checks what
    /// the readers make of them.
    /// </summary>
    public class SharedMemoryReaderTests : IDisposable
    {
        /// <summary>
        /// Every map stays open until Dispose, which xUnit calls after each test. A named map whose
        /// last handle is closed can no longer be opened by name.
        /// </summary>
        private readonly List<MemoryMappedFile> maps = new List<MemoryMappedFile>();

        public void Dispose()
        {
            maps.ForEach(i => i.Dispose());
        }

        private void Publish<T>(string name, T value) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            var map = MemoryMappedFile.CreateNew(name, size);
            maps.Add(map);
            var bytes = new byte[size];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            using (var view = map.CreateViewStream())
            {
                view.Write(bytes, 0, size);
            }
        }

        /// <summary>
        /// Copies the text without a terminator, and the zeroed target supplies the trailing zeros.
        /// A text longer than the target makes Array.Copy throw.
        /// </summary>
        private static void Name(byte[] target, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            Array.Copy(bytes, target, bytes.Length);
        }

        /// <summary>
        /// Equal begin and end versions publish a finished update. Unequal ones publish a telemetry
        /// block caught mid-write.
        /// </summary>
        private void PublishRF2(uint telemetryBegin, uint telemetryEnd)
        {
            var telemetry = SharedMemoryHelper.CreateZeroInitialized<rF2Telemetry>();
            telemetry.mVersionUpdateBegin = telemetryBegin;
            telemetry.mVersionUpdateEnd = telemetryEnd;
            telemetry.mNumVehicles = 2;
            // Telemetry and scoring share ID 7 in slot 1, while scoring slot 0 has ID 3, so a
            // wrong pairing shows in the ID check below.
            telemetry.mVehicles[1].mID = 7;
            telemetry.mVehicles[1].mGear = 3;
            telemetry.mVehicles[1].mEngineRPM = 6500;
            telemetry.mVehicles[1].mWheels[2].mBrakeTemp = 573;
            var scoring = SharedMemoryHelper.CreateZeroInitialized<rF2Scoring>();
            scoring.mScoringInfo.mNumVehicles = 2;
            scoring.mScoringInfo.mLapDist = 5000;
            scoring.mScoringInfo.mCurrentET = 123.5;
            scoring.mVehicles[0].mID = 3;
            scoring.mVehicles[1].mID = 7;
            scoring.mVehicles[1].mIsPlayer = 1;
            // 1250 of the 5000 lap length gives the 0.25 asserted below.
            scoring.mVehicles[1].mLapDist = 1250;
            Name(scoring.mVehicles[1].mDriverName, "Alice");
            var extended = SharedMemoryHelper.CreateZeroInitialized<rF2Extended>();
            extended.mPhysics.mTractionControl = 2;
            Publish(CrewChiefV4.rFactor2.rFactor2Constants.MM_TELEMETRY_FILE_NAME, telemetry);
            Publish(CrewChiefV4.rFactor2.rFactor2Constants.MM_SCORING_FILE_NAME, scoring);
            Publish(CrewChiefV4.rFactor2.rFactor2Constants.MM_EXTENDED_FILE_NAME, extended);
        }

        [Fact]
        public void RFactor2BuffersAreReadIntoOneSnapshot()
        {
            using (var reader = new RF2SharedMemoryReader())
            {
                // Nothing is published yet, so this is a read failure, not corruption. The same
                // reader must then open the maps on a later read.
                Assert.Throws<GameDataReadException>(() => reader.ReadGameData(false));

                PublishRF2(5, 5);
                var res = (RF2SharedMemoryReader.RF2StructWrapper)reader.ReadGameData(false);

                var player = res.scoring.mVehicles[1];
                Assert.Equal(1, player.mIsPlayer);
                Assert.Equal("Alice", RF2ManagerBase<global::RfactorReader.RF2.WrapV2>.getNameFromBytes(player.mDriverName));
                Assert.Equal(0.25, player.mLapDist / res.scoring.mScoringInfo.mLapDist);
                Assert.Equal(123.5, res.scoring.mScoringInfo.mCurrentET);
                var telemetry = res.telemetry.mVehicles[1];
                Assert.Equal(player.mID, telemetry.mID);
                Assert.Equal("3", RF2ManagerBase<global::RfactorReader.RF2.WrapV2>.GetGear(telemetry.mGear));
                Assert.Equal(6500, telemetry.mEngineRPM);
                Assert.Equal(573, telemetry.mWheels[2].mBrakeTemp);
                Assert.Equal(2, res.extended.mPhysics.mTractionControl);
            }
        }

        [Fact]
        public void RFactor2TelemetryCaughtMidWriteIsRefused()
        {
            // Begin 6 against end 5 means the game is taken to be mid-write.
            PublishRF2(6, 5);
            using (var reader = new RF2SharedMemoryReader())
            {
                Assert.Throws<GameDataCorruptionException>(() => reader.ReadGameData(false));
            }
        }

        [Fact]
        public void RFactor1BlockIsRead()
        {
            var shared = SharedMemoryHelper.CreateZeroInitialized<rfShared>();
            shared.currentET = 42.5f;
            // Gear -1 is reverse, shown as "R".
            shared.gear = -1;
            shared.wheel[1].temperature[2] = 350;
            shared.vehicle[4].isPlayer = 1;
            shared.vehicle[4].bestLapTime = 91.25f;
            // Spaces and '#' must survive the byte-to-string conversion.
            Name(shared.vehicle[4].vehicleName, "Formula Truck #12");
            Name(shared.trackName, "Interlagos");
            Publish(rFactor1Constants.MM_FILE_NAME, shared);

            using (var reader = new RF1SharedMemoryReader())
            {
                var res = ((RF1SharedMemoryReader.RF1StructWrapper)reader.ReadGameData(false)).data;

                Assert.Equal(42.5f, res.currentET);
                Assert.Equal("R", RFManager.GetGear(res.gear));
                Assert.Equal(350, res.wheel[1].temperature[2]);
                Assert.Equal("Interlagos", RFManager.getNameFromBytes(res.trackName));
                Assert.Equal(1, res.vehicle[4].isPlayer);
                Assert.Equal(91.25f, res.vehicle[4].bestLapTime);
                Assert.Equal("Formula Truck #12", RFManager.getNameFromBytes(res.vehicle[4].vehicleName));
            }
        }
    }
}
