using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GameReaderCommon;
using PibosoReader.Models.KRP;
using Xunit;

namespace SimHub.Tests.PibosoReaderModels
{
    public class ProxyBlockTests
    {
        /// <summary>
        /// The test stands in for the Kart Racing Pro plugin: it publishes the proxy block under the
        /// name KRPManager opens, and reads it back through the same reader.
        /// </summary>
        [Fact]
        public void KartProxyBlockIsReadAsTheGameLaysItOut()
        {
            var proxy = SharedMemoryHelper.CreateZeroInitialized<SProxyData_t>();
            proxy.m_iState = 2;
            proxy.m_sData.m_iRPM = 14500;
            // Gear -1 must read back as "R".
            proxy.m_sData.m_iGear = -1;
            proxy.m_sData.m_fSpeedometer = 25.5f;
            "Lonato".ToCharArray().CopyTo(proxy.m_sEvent.m_szTrackName, 0);
            proxy.m_iSplit = 2;
            proxy.m_sSplit[1].m_iSplitTime = 31234;
            proxy.m_fCurLapTime = 12.5f;

            var size = Marshal.SizeOf(typeof(SProxyData_t));
            var bytes = new byte[size];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(proxy, handle.AddrOfPinnedObject(), false);
            handle.Free();

            // The map name must match the name the reader opens.
            using (var map = MemoryMappedFile.CreateNew("Local\\SH_KRPProxyObject", size))
            using (var reader = new SharedMemoryReaderLegacy<SProxyData_t>("Local\\SH_KRPProxyObject"))
            {
                using (var view = map.CreateViewStream())
                {
                    view.Write(bytes, 0, size);
                }
                reader.Start();
                var watch = Stopwatch.StartNew();
                // Waits for up to 10 seconds. The next line fails the test if the reader never
                // started.
                while (!reader.IsRunning && watch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(50);
                }

                Assert.True(reader.IsRunning);
                var data = reader.Data();
                Assert.Equal(2, data.m_iState);
                Assert.Equal(14500, data.m_sData.m_iRPM);
                Assert.Equal("R", KRPManager.GetGear(data.m_sData.m_iGear));
                Assert.Equal(25.5f, data.m_sData.m_fSpeedometer);
                Assert.Equal("Lonato", new string(data.m_sEvent.m_szTrackName.TakeWhile(i => i != '\0').ToArray()));
                Assert.Equal(31234, data.m_sSplit[1].m_iSplitTime);
                Assert.Equal(12.5f, data.m_fCurLapTime);
            }
        }
    }
}
