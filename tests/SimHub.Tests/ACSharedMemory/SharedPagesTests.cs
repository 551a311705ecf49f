using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using ACSharedMemory.ACEVO.MMFModels;
using ACSharedMemory.ACR.Reader;
using Xunit;
using Acc = ACSharedMemory.ACC.MMFModels;
using Acr = ACSharedMemory.ACR.MMFModels;

namespace SimHub.Tests.ACSharedMemory
{
    public class SharedPagesTests
    {
        /// <summary>
        /// The array is pinned so its address cannot move while PtrToStructure copies from it; the
        /// handle is freed even if marshalling throws.
        /// </summary>
        private static T FromBytes<T>(byte[] bytes)
        {
            var h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(T)); }
            finally { h.Free(); }
        }

        [Fact]
        public void PagesAreReadAtTheGamesOffsets()
        {
            // Physics: gas at 4, rpms at 20, speed at 28, localVelocity after the contact arrays.
            var physics = new byte[Marshal.SizeOf(typeof(Acc.Physics))];
            BitConverter.GetBytes(0.5f).CopyTo(physics, 4);
            BitConverter.GetBytes(7200).CopyTo(physics, 20);
            BitConverter.GetBytes(212.5f).CopyTo(physics, 28);
            // The offset is looked up because the arrays before it make a fixed number fragile; +8
            // is the third 4-byte float, index 2.
            var localVelocity = (int)Marshal.OffsetOf(typeof(Acc.Physics), nameof(Acc.Physics.LocalVelocity));
            BitConverter.GetBytes(55f).CopyTo(physics, localVelocity + 8);
            var p = FromBytes<Acc.Physics>(physics);
            Assert.Equal(0.5f, p.Gas);
            Assert.Equal(7200, p.Rpms);
            Assert.Equal(212.5f, p.SpeedKmh);
            Assert.Equal(55f, p.LocalVelocity[2]);
            // The same physics layout stands behind the EVO page.
            Assert.Equal(Marshal.SizeOf(typeof(Acc.Physics)), Marshal.SizeOf(typeof(SPageFilePhysics)));
            // Equal sizes alone would not catch a reordered field, so the same bytes must also
            // give the same speed.
            Assert.Equal(212.5f, FromBytes<SPageFilePhysics>(physics).speedKmh);
            // Assetto Corsa's physics page is the front part of it.
            Assert.Equal(Marshal.OffsetOf(typeof(Acc.Physics), "tyreTemp"), Marshal.OffsetOf(typeof(global::ACSharedMemory.AC.MMFModels.Physics), "tyreTemp"));

            // Graphics: status at 4, the UTF-16 time strings from 12 (15 chars each).
            var graphics = new byte[Marshal.SizeOf(typeof(Acc.Graphics))];
            BitConverter.GetBytes((int)Acc.AC_STATUS.AC_LIVE).CopyTo(graphics, 4);
            System.Text.Encoding.Unicode.GetBytes("1:23.456").CopyTo(graphics, 12);
            // 12 + four 15-char UTF-16 strings (4 × 30 = 120 bytes) + 8 + 4 puts iLastTime at byte
            // 144.
            BitConverter.GetBytes(83456).CopyTo(graphics, 12 + 4 * 30 + 8 + 4);   // iLastTime
            // Looked up by name, so the test follows the struct if fields before it move.
            var isValid = (int)Marshal.OffsetOf(typeof(Acc.Graphics), "isValidLap");
            BitConverter.GetBytes(1).CopyTo(graphics, isValid);
            var g = FromBytes<Acc.Graphics>(graphics);
            Assert.Equal(Acc.AC_STATUS.AC_LIVE, g.Status);
            Assert.Equal("1:23.456", g.CurrentTime);
            Assert.Equal(83456, g.iLastTime);
            Assert.True(g.IsValidLap());
            // The array has a fixed marshalled length of 60 even when every byte is zero.
            Assert.Equal(60, g.CarCoordinates.Length);
        }

        [Fact]
        public void GroupReaderReadsTheThreeMaps()
        {
            MemoryMappedFile physics, graphics, statics;
            try
            {
                // These names must match the ones the reader opens; creating the maps first is
                // what lets it find them.
                physics = MemoryMappedFile.CreateNew("Local\\acpmf_physics", Marshal.SizeOf(typeof(Acr.Physics)));
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is NotSupportedException || ex is System.IO.IOException)
            {
                // Named maps are a Windows feature; the page layouts are checked above.
                return;
            }
            graphics = MemoryMappedFile.CreateNew("Local\\acpmf_graphics", Marshal.SizeOf(typeof(Acr.Graphics)));
            // The graphics map stays all zeros but must still exist for the reader to open all
            // three.
            statics = MemoryMappedFile.CreateNew("Local\\acpmf_static", Marshal.SizeOf(typeof(Acr.StaticInfo)));
            try
            {
                using (var v = physics.CreateViewAccessor())
                {
                    // Both literals are ints, so each write fills 4 bytes at that offset.
                    v.Write(0, 99);       // PacketId
                    v.Write(20, 6100);    // Rpms
                }
                using (var v = statics.CreateViewAccessor())
                {
                    var trackSpline = (int)Marshal.OffsetOf(typeof(Acr.StaticInfo), nameof(Acr.StaticInfo.TrackSplineLength));
                    v.Write(trackSpline, 5120.5f);
                }
                // The reader is disposed before the maps, so its views are closed before the maps
                // go away.
                using (var reader = new ACRSharedMemoryGroupReader())
                {
                    Assert.True(reader.TryOpenDebounced());
                    var raw = reader.ReadAll();
                    Assert.Equal(99, raw.Physics.PacketId);
                    Assert.Equal(6100, raw.Physics.Rpms);
                    Assert.Equal(5120.5f, raw.StaticInfo.TrackSplineLength);
                }
            }
            finally
            {
                physics.Dispose();
                graphics.Dispose();
                statics.Dispose();
            }
        }
    }
}
