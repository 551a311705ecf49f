/*
 * Binds the shared Forza manager to the FM7Packet layout, with the app container display name
 * "Forza Motorsport 7".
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
    public class FM7Manager : ForzaManager<FM7Packet>
    {
        public FM7Manager() : base("Forza Motorsport 7", "FM7")
        {
           
        }
    }
}
