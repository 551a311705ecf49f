/*
 * Reuses the GT7 manager, overriding only reader creation so GTSport data is read instead.
 */
using GameReaderCommon;
using GTReader;
using System;

namespace GTReader
{
    public class GTSportManager : GT7Manager
    {

        public override IDisposable GetNewReader(int port)
        {
            // Keeps the new reader in datareader as well as returning it to the caller.
            return datareader = new GTReader(port, 33339, GTVersion.GTSport, TargetIP);
        }
    }
}
