/*
 * Receives FSTelemetry over UDP, with each datagram decoded as one UTF-8 JSON document.
 */
namespace GSIReader.FlightSimulator
{
  using System;
  using System.Text;
  using GameReaderCommon.UDP;
  using Newtonsoft.Json;
  using SimHubFS.DataDefinition;

  public class FlightSimulatorReader : UDPTelemetryReaderBase<FSTelemetry>
  {
    public FlightSimulatorReader(int port) : base(port)
    {
    }


    /// <summary>
    /// A payload that is not valid JSON makes DeserializeObject throw.
    /// </summary>
    public override FSTelemetry Convert(byte[] data)
    {
      return JsonConvert.DeserializeObject<FSTelemetry>(Encoding.UTF8.GetString(data));
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
  }
}
