// Stands in for the Asetek display service (the RaceHub wheels' screen connection, not in the repo):
// a plain stand-in that only lets the code run; it finds no screen, so ConnectToScreen reports not connected.
using SimHub.BitmapDisplay.Core;

namespace SimHub.BitmapDisplay.MMF.Asetek
{
    public class AsetekMMFService : BitmapDisplayServiceBase
    {
    }
}

namespace SimHub.BitmapDisplay.MMF.Asetek.Models
{
    /// <summary>
    /// The wheel the Asetek service reports on connection (ConnectionResult.ExtraInfos).
    /// </summary>
    public struct SteeringWheelIdentifier
    {
    }
}
