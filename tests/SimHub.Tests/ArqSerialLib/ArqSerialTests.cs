using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using ArqSerialLib;
using SimHub.Tests.SimHubSystem;
using Xunit;

namespace SimHub.Tests.ArqSerialLib
{
    public class ArqSerialTests
    {
        [Fact]
        public void Crc8IsTheDvbS2Checksum()
        {
            // 0xBC is the published check value of CRC-8/DVB-S2 for the ASCII bytes "123456789".
            Assert.Equal(0xBC, CRC8.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
            // Checksumming two arrays must equal checksumming their concatenation.
            Assert.Equal(CRC8.ComputeChecksum(new byte[] { 1, 2, 3, 4 }), CRC8.ComputeChecksum(new byte[] { 1, 2 }, new byte[] { 3, 4 }));
        }

        [Fact]
        public void DatagramIsFramedAcknowledgedAndTheReplyReadBack()
        {
            var port = new DevicePort();
            var arq = new ArqSerial(port);
            arq.Open();
            try
            {
                arq.Write("hi!");
                arq.Flush();

                // Four header bytes, three payload bytes and one CRC byte make 8.
                var frame = port.Receive(8);
                Assert.Equal(new byte[] { 1, 1, 255, 3, (byte)'h', (byte)'i', (byte)'!' }, frame.Take(7).ToArray());
                // The CRC covers bytes 2 to 6 (255, the length 3 and the payload), not the first
                // two bytes.
                Assert.Equal(CRC8.ComputeChecksum(frame.Skip(2).Take(5).ToArray()), frame[7]);
                // One datagram is sent but not yet acknowledged.
                Assert.Equal(1, arq.Ahead);

                // ACK of the stream start id, then a data block with its terminator.
                port.Send(3, 255);
                port.Send(6, 3, (byte)'o', (byte)'k', (byte)'\n', 32);

                // ReadLine returns the text without the newline terminator.
                Assert.Equal("ok", arq.ReadLine());
                Assert.Equal(0, arq.Ahead);
            }
            finally
            {
                arq.Close();
            }
        }

        [Fact]
        public void NackResendsTheOutstandingDatagramAfterAPreamble()
        {
            var port = new DevicePort();
            var arq = new ArqSerial(port);
            arq.Open();
            try
            {
                arq.Write(new byte[] { 10, 20 });
                arq.Flush();
                // Two payload bytes give a 7-byte frame.
                var frame = port.Receive(7);

                port.Send(4, 255, 1);

                // The resend is preceded by four zero bytes and then repeats the first frame byte
                // for byte.
                Assert.Equal(new byte[] { 0, 0, 0, 0 }, port.Receive(4));
                Assert.Equal(frame, port.Receive(7));
                port.Send(3, 255);
                // The counters are checked only after Sync, following the ACK.
                arq.Sync();
                Assert.Equal(1, arq.FailedDatagramsCount);
                Assert.Equal(0, arq.Ahead);
            }
            finally
            {
                arq.Close();
            }
        }
    }
}
