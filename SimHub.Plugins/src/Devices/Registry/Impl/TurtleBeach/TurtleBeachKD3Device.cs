using LanleLio;
using GameReaderCommon;
using HidSharp;
using SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.Packets;

namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach
{
    public class TurtleBeachKD3Device : TurtleBeachV1Device
    {

        /// <summary>
        /// USB product id for the KD3 wheel.
        /// </summary>
        public override int Pid { get => 0x7130; }

        public override string productName => "KD3";
    }
}
