/*
 * Binds the shared Forza manager to the FH4Packet layout and finds the loopback app container by
 * the display name "Forza Horizon 4".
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
    public class FH4Manager : ForzaManager<FH4Packet>
    {
        public FH4Manager() : base("Forza Horizon 4", "FH4")
        {
           
        }
    }
}
