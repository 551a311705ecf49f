using GameReaderCommon;
using ksBroadcastingNetwork.Structs;
using System.Collections.Generic;
using System.Linq;

namespace ACSharedMemory
{
    /// <summary>
    /// An opponent built from the broadcasting feed; ExtraData is the car update it comes from.
    /// </summary>
    public class ACCOpponent : Opponent
    {
        public new RealtimeCarUpdate ExtraData
        {
            get => base.ExtraData?.OfType<RealtimeCarUpdate>().FirstOrDefault();
            set => base.ExtraData = value == null ? null : new List<object> { value };
        }
    }
}
