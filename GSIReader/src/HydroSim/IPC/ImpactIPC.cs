using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// One hull impact: the session time it happened, where on the boat (x below zero is the left
    /// side), the acceleration it caused and its kind (0 is water, above 0 a collision).
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ImpactIPC
    {
        public float time;
        public Vec3IPC position;
        public Vec3IPC acceleration;
        public int impactType;
    }
}
