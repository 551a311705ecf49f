/*
 * Holds one poll's Vehicle, World, Player and Mission plus FrameTime. Clone is a shallow copy that
 * shares the same sub-objects.
 */
using GSIReader.Fernbus.Models.CurrentVehicle;
using System;

namespace GSIReader.Fernbus
{
    public class FernbusWrap
    {
        public Vehicle Vehicle;
        public World World;
        public Player Player;
        public Mission Mission;
        public DateTime FrameTime { get; internal set; }
        public FernbusWrap Clone()
        {
            return MemberwiseClone() as FernbusWrap;
        }
    }
}
