/*
 * Configures the AMC variant of the Telvatra controller output. It turns on board-type reading,
 * names a minimum firmware version for enhancements, checks seven axes, and keeps RTS and DTR off
 * when the serial port is opened.
 */
using MathNet.Numerics.Financial;
using Simhub.Plugins.Motion.Models;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using TaltaZa.MotionControlPlatform.MessageHandlers;
using TaltaZa.Serial;
using WelraLix;
using static SimHub.Plugins.Motion.Setup.Review.ReviewManager;
using SimHub.Plugins.Motion.Setup.Review;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    public class TelvatraAMCControllerOutput : TelvatraControllerOutputBase<TelvatraAMCControllerOutputSettings>
    {
        protected override bool ReadBoardType { get; } = true;

        public TelvatraAMCControllerOutput()
        {
            // Each new instance registers both the connection and the mapping review keys as
            // Required.
            SimHub.Plugins.Motion.Setup.Review.ReviewManager.Register(SimHub.Plugins.Motion.Setup.Review.ReviewKey.Controller_Connection, SimHub.Plugins.Motion.Setup.Review.ReviewDefaultBehaviour.Required);
            SimHub.Plugins.Motion.Setup.Review.ReviewManager.Register(SimHub.Plugins.Motion.Setup.Review.ReviewKey.Controller_Mapping, SimHub.Plugins.Motion.Setup.Review.ReviewDefaultBehaviour.Required);
        }
        protected override string MinimumVersionForEnhancements => "2.26.8";
        /// <summary>
        /// Seven axes, matching the output count that TelvatraAMCControllerOutputSettings passes to
        /// its base.
        /// </summary>
        protected override int AxisToCheck => 7;

        protected override void BeforeSerialOpen(System.IO.Ports.ISerialPort serialPort)
        {
            // Base preparation runs first, so these two assignments decide the final line states
            // whatever the base set.
            base.BeforeSerialOpen(serialPort);
            serialPort.RtsEnable = false;
            serialPort.DtrEnable = false;
        }
    }
}
