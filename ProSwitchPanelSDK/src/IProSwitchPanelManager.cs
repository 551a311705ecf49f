using ProSwitchPanelSDK.ButtonEffects;
using ProSwitchPanelSDK.Events;
using System;
using System.Drawing;

namespace ProSwitchPanelSDK
{
    /// <summary>
    /// A connection to one Pro Switch Panel: its button colours, effects and button events.
    /// </summary>
    public interface IProSwitchPanelManager : IDisposable
    {
        event EventHandler<ButtonStateEventArgs> ButtonStateChanged;
        event EventHandler DeviceConnected;
        event EventHandler DeviceDisconnected;

        string RequestedDeviceSerialNumber { get; }
        bool IsConnected { get; }

        void Start();
        void AddEffect(int buttonNumber, IButtonEffect effect);
        void SetColor(int buttonNumber, Color color, uint brightness);
        Color GetColor(int x, int y);
        uint GetBrightness(int x, int y);
        void WithLedTransaction(Action a);
        void ApplyFirmwareSettingsColors();
    }
}
