/*
 * A disposable USB device manager that shows data of type T and exposes its current driver.
 */
using System;
using LanleLio.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public interface IUSBGenericManager<T> : IDisposable
    {
        void Close();

        void Display(T data);

        void DisplayExtra();

        bool IsConnected();

        IUSBDriver GetCurrentDriver();
    }
}
