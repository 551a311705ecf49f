using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Outputs.GenericCommon;
using SimHub.Plugins.Motion.Outputs.GenericCommon.Parts.Enums;
using SimHub.Plugins.Motion.Outputs.YawVR;
using Xunit;

namespace SimHub.Tests.Motion
{
    /// <summary>
    /// The outputs (GenericSerialOutputV2, GenericUDPOutputV2, SMC3Output) format each update with
    /// their protocol definition's update command (GenericCommand.GetBytes over a ProtcolContext of
    /// the actuator positions) and write those bytes to their port. The output objects carry WPF
    /// screens that Mono cannot load, so the tests build the definitions the way the outputs do and
    /// check the bytes they would send.
    /// </summary>
    public class OutputProtocolTests
    {
        private static byte[] Frame(GenericProtocolDefinitionV2 definition, string command, params double[] positions)
        {
            var update = definition.AddCommand(definition.UpdateCommands);
            update.Command = command;
            return update.GetBytes(new ProtcolContext(i => positions[i]));
        }

        [Fact]
        public void GenericSerialFrameCarriesThePositionsAsText()
        {
            var definition = new GenericProtocolDefinitionV2(true) { AxisFormat = AxisFormat.NumberString, AxisResolution = 8 };

            var bytes = Frame(definition, "X<Axis1a>Y<Axis2a>", 0.5, -0.5);

            // -1..1 onto 0..255: 0.5 gives 191.25, sent as 191; -0.5 gives 63.75, sent as 63
            Assert.Equal("X191Y63", Encoding.ASCII.GetString(bytes));
        }

        [Fact]
        public void AnAxisRangePartKeepsItsValueWhenTheCommandEditorWritesItBack()
        {
            var definition = new GenericProtocolDefinitionV2(false);
            definition.UpdateCommands[0].Command = "<Axis1,string,0,255>";
            // The command editor joins its parts' text into the new command
            var written = string.Join("", definition.UpdateCommands[0].CommandParserResult.Select(i => i.AsString()));

            // 0 onto 0..255 is 127.5, sent as 127
            Assert.Equal("127", Encoding.ASCII.GetString(Frame(definition, written, 0.0)));
        }

        [Fact]
        public void GenericUdpDatagramIsReceivedOnThisMachine()
        {
            var definition = new GenericProtocolDefinitionV2(false) { AxisFormat = AxisFormat.Binary, AxisResolution = 16 };
            var bytes = Frame(definition, "S<Axis1a>", 0.0);

            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                listener.Client.ReceiveTimeout = 2000;
                var port = ((IPEndPoint)listener.Client.LocalEndPoint).Port;
                // GenericUDPOutputV2 sends through SHUdpClient(TargetIPAddress, TargetPort)
                using (var client = new SHUdpClient("127.0.0.1", port))
                {
                    client.Send(bytes, bytes.Length);
                }
                var from = new IPEndPoint(IPAddress.Any, 0);
                var received = listener.Receive(ref from);

                // 16 bits, big-endian: 0 is 32767.5, sent as 32767 (0x7FFF)
                Assert.Equal(new byte[] { (byte)'S', 0x7F, 0xFF }, received);
            }
        }

        [Fact]
        public void Smc3EncodesPositionsAsTenBitTargets()
        {
            // SMC3Output.BeforeStartingMotion: binary axes of 10 bits in "[A..][B..][C..]"
            var definition = new GenericProtocolDefinitionV2(true) { AxisFormat = AxisFormat.Binary, AxisResolution = 10 };

            var bytes = Frame(definition, "[A<Axis1a>][B<Axis2a>][C<Axis3a>]", 0.5, -1, 0);

            // 0.5 -> 767 (0x02FF), -1 -> 0, 0 -> 511 (0x01FF), high byte first
            Assert.Equal(new byte[]
            {
                (byte)'[', (byte)'A', 0x02, 0xFF, (byte)']',
                (byte)'[', (byte)'B', 0x00, 0x00, (byte)']',
                (byte)'[', (byte)'C', 0x01, 0xFF, (byte)']',
            }, bytes);
        }

        [Fact]
        public void UsedActuatorsAreTheActuatorPartsOfTheCommands()
        {
            var definition = new GenericProtocolDefinitionV2(false);
            definition.UpdateCommands[0].Command = "<Actuator,LinearCornerFrontLeft><Actuator,SurgeAxis>";

            Assert.Equal(new[] { (MotionTarget.Primary, ActuatorRole.LinearCornerFrontLeft), (MotionTarget.Primary, ActuatorRole.SurgeAxis) },
                definition.GetUsedActuators());
        }

        [Fact]
        public void PoseAxisInt32PartSendsTheFourBytesOfItsValue()
        {
            var part = new CommandParserPartPoseAxis { PartFormat = PartFormat.Int32 };

            // 1000 is 0x000003E8, high byte first
            Assert.Equal(new byte[] { 0x00, 0x00, 0x03, 0xE8 }, part.GetBytesFromValue(1000).ToArray());
        }

        [Fact]
        public void PoseAxisClampWithOneBoundIsKeptWhenTheCommandIsWrittenBack()
        {
            var part = new CommandParserPartPoseAxis { PartFormat = PartFormat.Int32, ClampMax = 5 };
            var definition = new GenericProtocolDefinitionV2(false);
            definition.UpdateCommands[0].Command = part.AsString();
            var read = Assert.IsType<CommandParserPartPoseAxis>(definition.UpdateCommands[0].CommandParserResult.Single());

            // 10 clamped to at most 5
            Assert.Equal(new byte[] { 0, 0, 0, 5 }, read.GetBytesFromValue(10).ToArray());
        }

        [Fact]
        public void SettingPartClampReadsTheSameOnACommaDecimalSystem()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var definition = new GenericProtocolDefinitionV2(true);
                var update = definition.AddCommand(definition.UpdateCommands);
                update.Command = "<Setting:Gain|clamp=0.5,1.5|format=String|round=1>";
                var settings = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Settings.Gain", 0.0) };

                // 0 clamped to 0.5..1.5
                Assert.Equal("0.5", Encoding.ASCII.GetString(update.GetBytes(new ProtcolContext(settings: settings))));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void YawVrSendsItsAnglesAsTextToPort50010()
        {
            // YawVROutput.UpdateInternal hands pitch, -roll and -yaw to YawVRUDPProtocol.SendPosition,
            // which sends them to the device's address on UDP port 50010.
            var status = new YawVRStatus { YawDevice = new YawDevice { IPAddress = IPAddress.Loopback } };
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 50010)))
            using (var client = new UdpClient())
            {
                listener.Client.ReceiveTimeout = 2000;
                YawVRUDPProtocol.SendPosition(client, -5.25, 0, 190.5, status);
                var from = new IPEndPoint(IPAddress.Any, 0);
                var received = Encoding.UTF8.GetString(listener.Receive(ref from));

                // yaw, pitch, roll; each folded into -180..180 and written as 000.000
                Assert.Equal("Y[-169.500]P[-005.250]R[000.000]", received);
            }
        }
    }
}
