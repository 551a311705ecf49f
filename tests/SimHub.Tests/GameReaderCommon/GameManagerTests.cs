using System.Reflection;
using GameReaderCommon;
using LFSReader;
using XPlaneReader;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class GameManagerTests
    {
        // A game manager can be built under Mono only with the PresentationCore stand-in beside the
        // tests (its colour palette holds WPF colours). Naming it (SetGameName) still needs a WPF
        // dispatcher to wait on, which Mono's WindowsBase does not implement, so the game loop's
        // sample -> game data path cannot run here.
        [Fact]
        public void RotationRatesAreEstimatedWhenTheGameGivesOnlyAngles()
        {
            var manager = new BeamNgManagerExtra();
            manager.SetGameFamily(GameFamily.Flight);

            var capabilities = manager.GetFeedbackCapabilities(false);

            Assert.True(capabilities.Yaw && capabilities.Pitch && capabilities.Roll);
            Assert.True(capabilities.YawChangeVelocity && capabilities.YawChangeVelocityEstimated);
            Assert.True(capabilities.PitchChangeVelocity && capabilities.PitchChangeVelocityEstimated);
            Assert.True(capabilities.RollChangeVelocity && capabilities.RollChangeVelocityEstimated);
            Assert.Equal(GameFamily.Flight, capabilities.GameFamily);
        }

        private class XPlaneHeave : XPlaneManager
        {
            public double? Heave(XPlaneDataResult raw)
            {
                data.GameNewData = new StatusData<XPlaneDataResult>(GameUnitSettings) { Raw = raw };
                return GD_AccelerationHeave();
            }
        }

        // The computed acceleration already holds gravity, so an aircraft at rest and level has no heave.
        [Fact]
        public void XPlaneAircraftAtRestHasNoHeave()
        {
            var raw = new XPlaneDataResult { SharedData = new XPlaneReader.Core.SimHubSharedData() };
            typeof(XPlaneDataResult).GetMethod("UpdateComputedData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(raw, null);

            Assert.Equal(0, new XPlaneHeave().Heave(raw).Value, 3);
        }
    }
}
