using System;
using System.Collections.Generic;

using ACSharedMemory.AC.MMFModels;

using GameReaderCommon;

namespace ACSharedMemory.AC.Reader
{
    /// <summary>
    /// One snapshot of the three shared pages.
    /// </summary>
    [Serializable]
    public class ACRawData
    {
        public Physics Physics;

        public Graphics Graphics;

        public ACSharedMemory.StaticInfo StaticInfo;
    }

    /// <summary>
    /// Owns one reader per page and disposes all three together.
    /// </summary>
    public class ACSharedMemoryGroupReader : IDisposable
    {
        public SharedMemoryReader<Physics> Physics { get; }

        public SharedMemoryReader<Graphics> Graphics { get; }

        public SharedMemoryReader<ACSharedMemory.StaticInfo> StaticInfo { get; }

        public ACSharedMemoryGroupReader()
        {
            Physics = new SharedMemoryReader<Physics>("Local\\acpmf_physics", false);
            Graphics = new SharedMemoryReader<Graphics>("Local\\acpmf_graphics", false);
            StaticInfo = new SharedMemoryReader<ACSharedMemory.StaticInfo>("Local\\acpmf_static", false);
        }

        /// <summary>
        /// True only once all three pages have opened; stops at the first one that is missing.
        /// </summary>
        public bool TryOpenDebounced()
        {
            return Physics.TryOpenDebounced() && Graphics.TryOpenDebounced() && StaticInfo.TryOpenDebounced();
        }

        public ACRawData ReadAll()
        {
            return new ACRawData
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
