// Stands in for the SymProjects fan controller V2 driver (a device whose USB protocol no file of the
// program shows): it only lets ShakeItWind's SymProjects fan output run; no such device is ever found.
using LanleLio.Base;
using LanleLio.Interfaces;
using System;

namespace LanleLio
{
    public class SymProjectsFanControllerV2 : DriverBase, IDisposable, IUSBDriver
    {
        public static SymProjectsFanControllerV2 GetDevice(int pid) => null;

        public bool SetOutput(double speed, bool force) => false;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
