using System;
using System.Collections.Generic;

using ACSharedMemory.ACC.MMFModels;

using GameReaderCommon;
using ksBroadcastingNetwork.Structs;

namespace ACSharedMemory.ACC.Reader
{
    /// <summary>
    /// One snapshot of the three shared pages, with what the broadcasting feed had received at that time.
    /// </summary>
    [Serializable]
    public class ACCRawData
    {
        public Physics Physics;

        public Graphics Graphics;

        public ACC.MMFModels.StaticInfo StaticInfo;

        /// <summary>Latest session update from the broadcasting feed, or null.</summary>
        public RealtimeUpdate Realtime;

        /// <summary>Track data from the broadcasting feed, or null.</summary>
        public TrackData Track;

        /// <summary>Latest update of each car, keyed by car index, or null.</summary>
        public Dictionary<int, RealtimeCarUpdate> Cars;
    }

    /// <summary>
    /// Owns one reader per page and disposes all three together.
    /// </summary>
    public class ACCSharedMemoryGroupReader : IDisposable
    {
        public SharedMemoryReader<Physics> Physics { get; }

        public SharedMemoryReader<Graphics> Graphics { get; }

        public SharedMemoryReader<ACC.MMFModels.StaticInfo> StaticInfo { get; }

        public ACCSharedMemoryGroupReader()
        {
            Physics = new SharedMemoryReader<Physics>("Local\\acpmf_physics", false);
            Graphics = new SharedMemoryReader<Graphics>("Local\\acpmf_graphics", false);
            StaticInfo = new SharedMemoryReader<ACC.MMFModels.StaticInfo>("Local\\acpmf_static", false);
        }

        /// <summary>
        /// True only once all three pages have opened; stops at the first one that is missing.
        /// </summary>
        public bool TryOpenDebounced()
        {
            return Physics.TryOpenDebounced() && Graphics.TryOpenDebounced() && StaticInfo.TryOpenDebounced();
        }

        public ACCRawData ReadAll()
        {
            return new ACCRawData
            {
                Physics = Physics.ReadFast(),
                Graphics = Graphics.ReadFast(),
                StaticInfo = StaticInfo.ReadFast(),
            };
        }

        public void Dispose()
        {
            Physics.Dispose();
            Graphics.Dispose();
            StaticInfo.Dispose();
        }
    }
}
