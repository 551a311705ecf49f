using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.Telvatra.UI;
using SimHub.Plugins.Motion.Setup.Review;
using System.IO.Ports;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Telvatra;

public class TelvatraAMCOpenHardwareControllerOutput : SerialOutputBase<TelvatraAMCOpenHardwareControllerOutputSettings>
{
    public override int RefreshRateMs => this.Settings.UpdateIntervalMs;

    /// <summary>
    /// Connection and mapping must both be reviewed before this controller is used.
    /// </summary>
    public TelvatraAMCOpenHardwareControllerOutput()
    {
        this.ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
        this.ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);
    }

    protected override void BeforeSerialOpen(ISerialPort serialPort)
    {
        base.BeforeSerialOpen(serialPort);
        // DTR and RTS settings are lost if send just after opening the serial port. 
        // They will be set properly only later. The caller will "reopen" the serial port, setting those values properly,
        // which cause a disconnect / reconnect sequence on the arduino board (something that we want to avoid).
        // Normal operation of the plugin does not require those pins, so we simply disable them from being automatically set. 
        serialPort.RtsEnable = false;
        // Both lines stay off for the whole session, since the base defaults are overridden before
        // opening.
        serialPort.DtrEnable = false;
    }

    protected override void AfterSerialOpen(ISerialPort serialPort)
    {
        // Incoming controller data is discarded once the port is open, so the receive buffer never
        // grows.
        SubscribeDiscardData(serialPort);
    }

    [JsonIgnore] public override string Name => "Telvatra Open Hardware Servo Controller";
    [JsonIgnore] public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandTelvatra.png";
    public override Control SettingsControl => new UI.TelvatraAMCOpenHardwareControllerOutputSettings() { Output = this };
}

/// <summary>
/// Same protocol and serial handling as the open hardware controller; only the name and review
/// needs differ.
/// </summary>
public class TelvatraAMCMDBOXControllerOutput : TelvatraAMCOpenHardwareControllerOutput
{
    public TelvatraAMCMDBOXControllerOutput()
    {
        this.ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
        // Mapping review is optional for this box, unlike the base controller.
        this.ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Optional);
    }

    [JsonIgnore] public override string Name => "Telvatra AMC MDBOX";
    [JsonIgnore] public override string PreviewIcon => "/SimHub.Plugins.Motion;component/Ressources/BrandTelvatra.png";
}
