/*
 * Disposable USB device manager generic over data T: display T, close, check connection, get
 * current driver.
 */
using LanleLio.Interfaces;
using System;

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
