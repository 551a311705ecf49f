/*
 * Holds one poll of the four API objects and its time; Clone copies those references, not the
 * objects.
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
