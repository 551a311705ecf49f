using System;
using System.Collections.Generic;

using ACSharedMemory.ACR.MMFModels;

using GameReaderCommon;

namespace ACSharedMemory.ACR.Reader
{
    /// <summary>
    /// One snapshot of the three shared pages.
    /// </summary>
    [Serializable]
    public class ACRRawData
    {
        public Physics Physics;

        public Graphics Graphics;

        public ACR.MMFModels.StaticInfo StaticInfo;

        /// <summary>Milliseconds on the manager's clock when the pages were read.</summary>
        public double ReadAt;
    }

    /// <summary>
    /// Owns one reader per page and disposes all three together.
    /// </summary>
    public class ACRSharedMemoryGroupReader : IDisposable
    {
        public SharedMemoryReader<Physics> Physics { get; }

        public SharedMemoryReader<Graphics> Graphics { get; }

        public SharedMemoryReader<ACR.MMFModels.StaticInfo> StaticInfo { get; }

        public ACRSharedMemoryGroupReader()
        {
            Physics = new SharedMemoryReader<Physics>("Local\\acpmf_physics", false);
            Graphics = new SharedMemoryReader<Graphics>("Local\\acpmf_graphics", false);
            StaticInfo = new SharedMemoryReader<ACR.MMFModels.StaticInfo>("Local\\acpmf_static", false);
        }

        /// <summary>
        /// True only once all three pages have opened; stops at the first one that is missing.
        /// </summary>
        public bool TryOpenDebounced()
        {
            return Physics.TryOpenDebounced() && Graphics.TryOpenDebounced() && StaticInfo.TryOpenDebounced();
        }

        public ACRRawData ReadAll()
        {
            return new ACRRawData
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
