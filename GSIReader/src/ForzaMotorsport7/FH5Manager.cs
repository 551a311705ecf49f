/*
 * Binds the shared Forza manager to the FH4Packet layout, with the app container display name
 * "Forza Horizon 5".
 */
using TaltaZa;
using GameReaderCommon;
using TaltaZa.Extensions;
using TaltaZa.Loopback;
using System.Windows;
using Semver;
using static TaltaZa.Loopback.UWPLoopUtil;
using SimHub.Logging;

namespace GSIReader.ForzaMotorsport7
{
    public class FH5Manager : ForzaManager<FH4Packet>
    {
        public FH5Manager() : base("Forza Horizon 5", "FH5")
        {
           
        }
    }
}
