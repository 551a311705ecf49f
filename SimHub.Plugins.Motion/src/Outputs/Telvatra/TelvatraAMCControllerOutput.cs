/*
 * Serial output for the AMC Telvatra controller, built on the shared Telvatra output base with its
 * own settings type. It asks the base to read the board type and registers the connection and
 * mapping review steps as required.
 */
namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    using SimHub.Plugins.Motion.Setup.Review;
    using System.IO.Ports;

    public class TelvatraAMCControllerOutput : TelvatraControllerOutputBase<TelvatraAMCControllerOutputSettings>
    {
        protected override bool ReadBoardType { get; } = true;

        public TelvatraAMCControllerOutput()
           : base()
        {
            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
            ReviewManager.Register(ReviewKey.Controller_Mapping, ReviewDefaultBehaviour.Required);
        }

        protected override string MinimumVersionForEnhancements => "2.26.8";
        protected override int AxisToCheck => 7;

        protected override void BeforeSerialOpen(ISerialPort serialPort)
        {
            // Base setup runs first, so the RTS and DTR values set below are the last ones written
            // before the port opens.
            base.BeforeSerialOpen(serialPort);

            serialPort.RtsEnable = false;
            serialPort.DtrEnable = false;
        }
    }
}
