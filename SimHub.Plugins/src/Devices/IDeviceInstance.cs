/*
 * Contract exposing a device's settings control, settings string and game-data updates.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.Devices
{
    public interface IDeviceInstance
    {
        Control GetUserControl();
        string GetSettings();
        void DataUpdate(GameReaderCommon.GameData data);
    }
}
