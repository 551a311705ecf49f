/*
 * Reuses the Codemasters telemetry manager under its own type: the constructor passes false to the
 * base constructor, and GetNewRawData only forwards to the base implementation.
 */
using GameReaderCommon;
using TaltaZa;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Timers;
using static CrewChiefV4.CodeMasters.CodeMastersStructs;

namespace LorvoTro
{
    public class GTA5ManualTransmissionManager : CodemastersManager
    {
        protected override TelemetryPacket GetNewRawData()
        {
            return base.GetNewRawData();
        }
        public GTA5ManualTransmissionManager() : base(false)
        {
        }
    }
}
