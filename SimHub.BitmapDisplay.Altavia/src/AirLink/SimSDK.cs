/*
 * Builds and parses the framed byte messages exchanged with dash devices and a wireless dongle. A
 * frame from SlinkFrame.GenFrame has a 12-byte header (55 AA, big-endian length, frame index, two
 * zero bytes, two address bytes, group, command), then the payload, a 16-bit byte-sum checksum and
 * AA 55. Parsers therefore find the group at offset 10, the command at 11 and the payload from 12.
 * DashFrame composes SlinkFrame payloads for network setup, LED control and chunked screen images,
 * and it parses touch reports. AirLinkFrame parses dongle configuration and device-list reports.
 * GetScreenWebsocketServerResponseData bundles frames that were already built behind a 64-byte
 * header.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace SimHub.BitmapDisplay.Altavia.AirLink
{
    public class SimSDK
    {
        /// <summary>
        /// 56 KiB, the largest image slice one screen frame carries. GetScreenFrame advances by
        /// this amount and GetScreenFramePayload caps each slice at it.
        /// </summary>
        private const int MaxImagePayloadSize = 57344;

        /// <summary>
        /// Start and end markers as they appear on the wire: 0x55 then 0xAA opens a frame, and 0xAA
        /// then 0x55 closes it.
        /// </summary>
        private const ushort SOF = 0xAA55;
        private const byte SOF_H = 0x55;
        private const byte SOF_L = 0xAA;
        private const ushort EOF = 0x55AA;
        private const byte EOF_H = 0xAA;
        private const byte EOF_L = 0x55;

        private const byte SIMLINK_GENERAL_GROUP            = 0x01;
        private const byte SIMLINK_GENERAL_DONGLE_DEV_LIST  = 0x06;
        private const byte SIMLINK_GENERAL_HOSTAPD_CONFIG   = 0x08;

        public class AirLinkFrame
        {
            /// <summary>
            /// Reads the access-point settings report (group 0x01, command 0x08) from a frame that
            /// starts at index 0. The SSID and passphrase are zero-terminated UTF-8 strings
            /// starting at offset 12, and any run of zero bytes between fields is skipped. Each
            /// scan needs a zero byte inside the array, or indexing throws.
            /// </summary>
            static public bool TryParseUpNetCfgFrame(in byte[] pFrameData, int nFrameLen, out string strSSID, out string strPassphrase, out int nScreenSvrIP, out int nScreenSvrPort)
            {
                bool bSuccess = false;

                strSSID = "";
                strPassphrase = "";
                nScreenSvrIP = 0;
                nScreenSvrPort = 0;

                // pFrameData must be strictly longer than nFrameLen, and frames of 14 bytes or
                // fewer are rejected. A rejected frame leaves every output empty or zero and
                // returns false.
                if (pFrameData.Length > nFrameLen && nFrameLen > 14)
                {
                    if (pFrameData[10] == SIMLINK_GENERAL_GROUP && pFrameData[11] == SIMLINK_GENERAL_HOSTAPD_CONFIG)
                    {
                        int nOffset = 12;   // in payload from slink frame

                        // get SSID
                        int nLen = 0;
                        for (nLen = 0; pFrameData[nOffset + nLen] != 0x00; nLen++) ;
                        strSSID = Encoding.UTF8.GetString(pFrameData, nOffset, nLen);
                        nOffset = nOffset + nLen;

                        // get passphrase
                        for (; pFrameData[nOffset] == 0x00; nOffset++) ;
                        for (nLen = 0; pFrameData[nOffset + nLen] != 0x00; nLen++) ;
                        strPassphrase = Encoding.UTF8.GetString(pFrameData, nOffset, nLen);
                        nOffset = nOffset + nLen;

                        // skip '0x00' padding
                        for (; pFrameData[nOffset] == 0x00; nOffset++) ;

                        // get tcp server addr (ip, port), present in bigEndian.
                        // 'C++ : inet_pton(AF_INET, ip, (void *)&socketAddr.sin_addr);' 
                        //   sets sin_addr.s_addr  = ip 
                        // Hence this IP is in big endian
                        nLen = 0;
                        // Success needs room for 4 IP bytes, 2 port bytes and the 4 checksum and
                        // end-marker bytes before nFrameLen.
                        if (nOffset < nFrameLen - (4 + 6))
                        {
                            // BitConverter reads in host byte order, so on a little-endian host
                            // the int has the same memory layout as the network-order address
                            // bytes.
                            nScreenSvrIP = BitConverter.ToInt32(pFrameData, nOffset);
                            nOffset += 4;

                            // The port is big-endian: bytes 0x1F 0x90 give 31*256+144 = 8080.
                            nScreenSvrPort = pFrameData[nOffset] * 256 + pFrameData[nOffset + 1];
                            bSuccess = true;
                        }
                    }
                }

                return bSuccess;
            }

            /// <summary>
            /// Reads the dongle's device list (group 0x01, command 0x06). Byte 12 holds the record
            /// count, and each record takes 128 bytes starting at offset 13, of which only the
            /// first 19 are read. Returns true only when at least one record is present.
            /// </summary>
            static public bool TryParseUpOnlineDashListFrame(in byte[] pFrameData, int nFrameLen, out List<DashInfo> listDashInfo)
            {
                listDashInfo = new List<DashInfo>();

                if (pFrameData.Length > nFrameLen && nFrameLen > 14)
                {
                    if (pFrameData[10] == SIMLINK_GENERAL_GROUP && pFrameData[11] == SIMLINK_GENERAL_DONGLE_DEV_LIST)
                    {
                        for (byte ucIndex = 0; ucIndex < pFrameData[12]; ucIndex++)
                        {
                            int nOffset = 13 + ucIndex * 128;
                            // Stops at the first record whose 19 read bytes would pass nFrameLen.
                            // For example, record 2 starts at 13+256 = 269 and needs nFrameLen of
                            // at least 288.
                            if (nOffset + 19 > nFrameLen)
                                break;
                            // A zero first byte marks an empty slot, which is skipped without
                            // ending the loop.
                            if (pFrameData[nOffset] != 0)
                            {
                                DashInfo info = new DashInfo();
                                // Record layout: slave address at +1, master address at +2, then
                                // big-endian serial (8 bytes), version (4), PID (2) and VID (2).
                                // Type is left at 0.
                                info.SlaveAddr = pFrameData[nOffset + 1];
                                info.MasterAddr = pFrameData[nOffset + 2];
                                info.SeriaNo = BinaryPrimitives.ReadUInt64BigEndian(new ReadOnlySpan<byte>(pFrameData, nOffset + 3, 8));
                                info.Version = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(pFrameData, nOffset + 11, 4));
                                info.Pid = BinaryPrimitives.ReadUInt16BigEndian(new ReadOnlySpan<byte>(pFrameData, nOffset + 15, 2));
                                info.Vid = BinaryPrimitives.ReadUInt16BigEndian(new ReadOnlySpan<byte>(pFrameData, nOffset + 17, 2));
                                listDashInfo.Add(info);
                            }
                        }
                    }
                }

                return listDashInfo.Count() > 0;
            }
        }

        /// <summary>
        /// One dash from the dongle's list. Its address pair is what SendBitmap passes to
        /// GetScreenFrame for outgoing image frames.
        /// </summary>
        public class DashInfo
        {
            public byte      Type;
            public byte      SlaveAddr;
            public byte      MasterAddr;
            public UInt64    SeriaNo;
            public UInt32    Version;
            public UInt16    Pid;
            public UInt16    Vid;
        }

        /// <summary>
        /// Touch parsers cast a raw byte to this type, so byte 1 becomes TOUCH_PRESSED. TOUCH_NONE
        /// (-1) cannot come from a byte, and bytes above 4 give unnamed values.
        /// </summary>
        public enum SimTouchType
        {
            TOUCH_NONE = -1,
            TOUCH_RELEASED = 0,
            TOUCH_PRESSED,
            TOUCH_MOVED,
            TOUCH_CANCELLED,
            TOUCH_MAX
        };

        /// <summary>
        /// One touch report. X and Y are decoded big-endian, and the two address bytes are copied
        /// from offsets 8 and 9 of the frame that carried it.
        /// </summary>
        public class TouchPoint
        {
            public byte ID;
            public UInt16 X;
            public UInt16 Y;
            public SimTouchType Type;
            public byte Pressure;
            public byte Active;
            public byte MasterAddr;
            public byte SlaveAddr;
        }

        public class DashFrame
        {
            /// <summary>
            /// These codes shadow the outer constants of the same names inside DashFrame.
            /// </summary>
            const byte SIMLINK_GENERAL_GROUP                = 0x01;
            const byte SIMLINK_DISPLAY_GROUP                = 0x02;

            const byte SIMLINK_GENERAL_DONGLE_DEV_LIST      = 0x06;
            const byte SIMLINK_GENERAL_HOSTAPD_CONFIG       = 0x08;
            const byte SIMLINK_DISPLAY_SET_TOUCH_EVENT      = 0x04;
            const byte SIMLINK_DISPLAY_SET_TOUCH_POINTS     = 0x05;

            /// <summary>
            /// Wraps the text command from genNetCfgFramePayload with group 0xF2, command 0x03 and
            /// frame index 0, sent to the given address pair.
            /// </summary>
            public static byte[] GenNetCfgFrame(byte ucMasterAddr, byte ucSlaveAddr, string strSSID, string strPassphrase, string strSvrIP, int nSvrPort)
            {
                return SimSDK.SlinkFrame.GenFrame(genNetCfgFramePayload(strSSID, strPassphrase, strSvrIP, nSvrPort), 0, 0xF2, 0x03, ucMasterAddr, ucSlaveAddr);
            }

            /// <summary>
            /// Handles two report kinds in group 0x02. Command 0x04 holds one point in bytes 12 to
            /// 19 and needs nFrameLen of at least 26. Command 0x05 holds a count at byte 12
            /// followed by 10-byte records, of which 8 bytes are read. In both, SlaveAddr comes
            /// from byte 8 and MasterAddr from byte 9. Returns true only if a point was produced.
            /// </summary>
            public static bool TryParseUpTouchPonitFrame(byte[] pFrameData, int nFrameLen, out List<TouchPoint> listTouchPoint)
            {
                listTouchPoint = new List<TouchPoint>();

                if (pFrameData.Length > nFrameLen && nFrameLen > 14)
                {
                    if (pFrameData[10] == SIMLINK_DISPLAY_GROUP && pFrameData[11] == SIMLINK_DISPLAY_SET_TOUCH_EVENT)
                    {
                        if (nFrameLen >= 12 + 14)
                        {
                            TouchPoint point = new TouchPoint();
                            point.ID = pFrameData[12];
                            // Big-endian: bytes 0x03 0x20 give 3*256+32 = 800.
                            point.X = (UInt16)(pFrameData[13] * 256 + pFrameData[14]);
                            point.Y = (UInt16)(pFrameData[15] * 256 + pFrameData[16]);
                            point.Type = (SimSDK.SimTouchType)pFrameData[17];
                            point.Pressure = pFrameData[18];
                            point.Active = pFrameData[19];
                            point.SlaveAddr = pFrameData[8];
                            point.MasterAddr = pFrameData[9];
                            listTouchPoint.Add(point);
                        }
                    }
                    else if (pFrameData[10] == SIMLINK_DISPLAY_GROUP && pFrameData[11] == SIMLINK_DISPLAY_SET_TOUCH_POINTS)
                    {
                        if (nFrameLen >= 12 + 5)
                        {
                            int nPointCount = pFrameData[12];
                            // The whole declared list must fit or nothing is parsed. For example,
                            // three points need nFrameLen of at least 17+30 = 47.
                            if (nFrameLen >= 12 + 5 + nPointCount * 10)
                            {
                                int nOffset = 13;
                                for (int i = 0; i < nPointCount; i++)
                                {
                                    TouchPoint point = new TouchPoint();
                                    point.ID = pFrameData[nOffset];
                                    point.X = (UInt16)(pFrameData[nOffset + 1] * 256 + pFrameData[nOffset + 2]);
                                    point.Y = (UInt16)(pFrameData[nOffset + 3] * 256 + pFrameData[nOffset + 4]);
                                    point.Type = (SimSDK.SimTouchType)pFrameData[nOffset + 5];
                                    point.Pressure = pFrameData[nOffset + 6];
                                    point.Active = pFrameData[nOffset + 7];
                                    point.SlaveAddr = pFrameData[8];
                                    point.MasterAddr = pFrameData[9];
                                    listTouchPoint.Add(point);

                                    nOffset += 10;
                                }
                            }
                        }
                    }
                }


                return listTouchPoint.Count() > 0;
            }

            /// <summary>
            /// Sends the LED permission payload under group 0x01, command 0x05, with frame index 0.
            /// </summary>
            public static byte[] GenLedCtrlPermFrame(byte ucMasterAddr, byte ucSlaveAddr, bool bAllow)
            {
                return  SimSDK.SlinkFrame.GenFrame(SimSDK.SlinkFrame.GenLedCtrlPermFramePayload(bAllow), 0, 0x01, 0x05, ucMasterAddr, ucSlaveAddr);
            }

            /// <summary>
            /// Splits LED updates into frames of at most 13 entries. A payload holds a 9-byte
            /// preamble plus 4 bytes per LED within 64 bytes, and 9+13*4 = 61 fits. Thirty LEDs
            /// give frames of 13, 13 and 4. Empty lists, or lists of unequal length, give an empty
            /// result.
            /// </summary>
            public static List<byte[]> GenLedColorFrame(byte ucMasterAddr, byte ucSlaveAddr, List<byte> listLedIndex, List<Color> listLedColor)
            {
                List<byte[]> listFrameData = new List<byte[]>();
                if (listLedIndex.Count > 0 && listLedIndex.Count == listLedColor.Count)
                {
                    int nOffset = 0;
                    while (nOffset < listLedIndex.Count)
                    {
                        int nLedCountPerFrame = listLedIndex.Count - nOffset;
                        if (nLedCountPerFrame > 13)
                            nLedCountPerFrame = 13;
                        Byte[] frameData = SimSDK.SlinkFrame.GenFrame(SimSDK.SlinkFrame.GenLedColorFramePayload(listLedIndex.GetRange(nOffset, nLedCountPerFrame).ToArray(), listLedColor.GetRange(nOffset, nLedCountPerFrame).ToArray()), 0, 0x01, 0x05, ucMasterAddr, ucSlaveAddr);
                        listFrameData.Add(frameData);
                        nOffset += nLedCountPerFrame;
                    }
                }

                return listFrameData;
            }

            /// <summary>
            /// Slices the encoded image into MaxImagePayloadSize pieces, each wrapped by GenFrame
            /// as group 0x02, command 0x03 with header frame index 0. The image's own frame index
            /// goes into the payload instead. A length of 0 returns an empty list.
            /// </summary>
            public static List<byte[]> GetScreenFrame(UInt16 nWidth, UInt16 nHeight, SimImageFormat stcFormat, UInt16 nFrameIndex, byte ucMasterAddr, byte ucSlaveAddr, byte[] dImageData, int dImageDataLength)
            {
                List<byte[]> listFrame = new List<byte[]>();
                byte bytePackIndex = 0;
                int nDataOffset = 0;
                while (nDataOffset < dImageDataLength)
                {
                    var payload = SimSDK.SlinkFrame.GetScreenFramePayload(nWidth, nHeight, stcFormat, nFrameIndex, bytePackIndex,nDataOffset, dImageData, dImageDataLength);

                    var data = SimSDK.SlinkFrame.GenFrame(payload, 0, SIMLINK_DISPLAY_GROUP, 0x03, ucMasterAddr, ucSlaveAddr);

                    listFrame.Add(data);

                    nDataOffset = nDataOffset + MaxImagePayloadSize;
                    bytePackIndex++;
                }

                return listFrame;
            }

            static private byte[] genNetCfgFramePayload(string strWlanName, string strPassphrase, string strSvrIP, int nSvrPort)
            {
                string strPayload = String.Format("slinksocket \"{0}\"  \"{1}\" \"ws://{2}:{3}\"\0", strWlanName, strPassphrase, strSvrIP, nSvrPort);
                return Encoding.UTF8.GetBytes(strPayload);
            }

            /// <summary>
            /// Packs pending control and image frames into one message. The 64-byte header holds
            /// the UUID in host byte order at bytes 0 to 7, the total frame byte count at 8 to 11
            /// and a flag word at 12 to 15. All control frames follow, then all image frames. Both
            /// lists are emptied afterwards, so the caller's queues are used up.
            /// </summary>
            public static byte[] GetScreenWebsocketServerResponseData(UInt64 ulDeviceUUID, ref List<byte[]> listImageFrame, ref List<byte[]> listCtrlFrame)
            {
                var lstPayload = new List<byte>();

                int nTransFlag = 0;
                int nTransSize = 0;

                lstPayload.AddRange(BitConverter.GetBytes(ulDeviceUUID));
                lstPayload.AddRange(Enumerable.Repeat((byte)0, 56));

                if (listCtrlFrame.Count > 0)
                {
                    foreach (var frame in listCtrlFrame)
                    {
                        lstPayload.AddRange(frame);
                        nTransSize = nTransSize + frame.Length;
                    }
                    //layer 0
                    nTransFlag |= 1 << 8;
                }
                if (listImageFrame.Count > 0)
                {
                    foreach (var frame in listImageFrame)
                    {
                        lstPayload.AddRange(frame);
                        nTransSize = nTransSize + frame.Length;
                    }
                    //layer 2
                    nTransFlag |= 1 << 0;
                }
                var byteaTransSize = BitConverter.GetBytes(nTransSize);

                var byteaTransFlag = BitConverter.GetBytes(nTransFlag);
                // Overwrites the zero placeholders in the header with the size and flags, both in
                // host byte order.
                for (int i = 0; i < 4; ++i)
                {
                    lstPayload[8 + i] = byteaTransSize[i];
                    lstPayload[12 + i] = byteaTransFlag[i];
                }

                listImageFrame.Clear();
                listCtrlFrame.Clear();

                return lstPayload.ToArray();
            }
        }

        public class SlinkFrame
        {
            /// <summary>
            /// Scans from nParseOffset for the first 55 AA whose length fits within nDataLen and
            /// leads to an AA 55 pair. A 55 AA that fails either check is skipped, and the scan
            /// moves on one byte. On success nFrameStartPos is the marker's index and nFrameLen is
            /// the length field plus 4; otherwise they stay -1 and 0.
            /// </summary>
            public static bool PeakFirstFrame(in byte[] pDataBuffer, int nDataLen, int nParseOffset, out int nFrameStartPos, out int nFrameLen)
            {
                bool bFoundFrame = false;
                nFrameStartPos = -1;
                nFrameLen = 0;

                for (; nParseOffset >= 0 && nParseOffset < nDataLen; nParseOffset++)
                {
                    if (pDataBuffer[nParseOffset] == 0x55 && pDataBuffer[nParseOffset + 1] == 0xAA)
                    {
                        // Example: length bytes 0x00 0x4C give 76, so the frame spans 80 bytes and
                        // its end marker sits at +78 and +79.
                        int nFrameDataLen = pDataBuffer[nParseOffset + 2] * 256 + pDataBuffer[nParseOffset + 3];
                        if (nDataLen - nParseOffset >= nFrameDataLen + 4)
                        {
                            if (pDataBuffer[nParseOffset + 2 + nFrameDataLen] == 0xAA && pDataBuffer[nParseOffset + 2 + nFrameDataLen + 1] == 0x55)
                            {
                                int nChecksum = pDataBuffer.Skip(nParseOffset).Take(nFrameDataLen - 4).Sum(b => b);
                                nFrameStartPos = nParseOffset;
                                nFrameLen = nFrameDataLen + 4;
                                bFoundFrame = true;
                                break;
                            }
                        }
                    }
                }

                return bFoundFrame;
            }

            /// <summary>
            /// The length counts from the length field through the checksum, which is payload plus
            /// 12, so the whole frame is payload plus 16 bytes. A 64-byte payload gives length 76
            /// (0x00 0x4C) and an 80-byte frame. The checksum is the sum of every earlier byte,
            /// start marker included, cut to 16 bits.
            /// </summary>
            public static byte[] GenFrame(byte[] pPayload, UInt16 nFrameIndex, byte ucGroup, byte ucCmd, byte ucMasterAddr, byte ucSlaveAddr)
            {
                var packData = new List<byte>()
                {
                    0x55,
                    0xAA,
                };

                // len
                UInt16 nDataLen = (UInt16)(pPayload.Length + 12);
                packData.Add((byte)(nDataLen / 256));
                packData.Add((byte)(nDataLen & 0xFF));
                // frame number
                packData.Add((byte)(nFrameIndex / 256));
                packData.Add((byte)(nFrameIndex & 0xFF));
                // total package
                packData.AddRange(Enumerable.Repeat((byte)0, 2));
                // address
                packData.Add(ucMasterAddr);   
                packData.Add(ucSlaveAddr);   
                // group | cmd
                packData.Add(ucGroup);
                packData.Add(ucCmd);
                // data
                packData.AddRange(pPayload);
                var checkSumVal = (ushort)packData.Sum(b => b);

                packData.Add((byte) (checkSumVal / 256));
                packData.Add((byte) (checkSumVal & 0xFF));

                packData.Add(0xAA);
                packData.Add(0x55);
                return packData.ToArray();
            }

            // 1 - switch
            static public byte[] GenLedCtrlPermFramePayload(bool bAllow)
            {
                // LED permission payload: 0xF0, five zeros, 0xEC, 0x02, then 0x01 to allow or 0x02
                // to deny, zero-padded to exactly 64 bytes.
                List<byte> listPacket = new List<byte>();
                listPacket.Add(0xF0);

                listPacket.AddRange(Enumerable.Repeat((byte)0, 5));

                listPacket.Add(0xEC);
                listPacket.Add(0x02);
                if (bAllow)
                    listPacket.Add(0x01);
                else
                    listPacket.Add(0x02);

                var fillLen = 64 - listPacket.Count();
                listPacket.AddRange(Enumerable.Repeat((byte)0x00, fillLen));
                return listPacket.ToArray();
            }

            // 2 - color
            static public byte[] GenLedColorFramePayload(byte[] pLedIndex, Color[] pLedColor)
            {
                // Accepts 1 to 13 LEDs with matching colours and returns an empty array otherwise.
                // Layout: 0xF0, five zeros, 0xEC, 0x03, the LED count, then index, R, G and B for
                // each LED, zero-padded to a multiple of 64. With 13 LEDs the 61 bytes get 3 bytes
                // of padding.
                if (pLedIndex.Length > 0 && pLedIndex.Length <= 13 && pLedIndex.Length == pLedColor.Length)
                {
                    List<byte> listPacket = new List<byte>();
                    listPacket.Add(0xF0);

                    listPacket.AddRange(Enumerable.Repeat((byte)0, 5));

                    listPacket.Add(0xEC);
                    listPacket.Add(0x03);
                    // sum of led cnt
                    listPacket.Add((byte)pLedIndex.Length);

                    for (int nIndex =0; nIndex < pLedIndex.Length; nIndex++)
                    {
                        listPacket.Add(pLedIndex[nIndex]);
                        listPacket.Add(pLedColor[nIndex].R);
                        listPacket.Add(pLedColor[nIndex].G);
                        listPacket.Add(pLedColor[nIndex].B);
                    }

                    var fillLen = 64 - listPacket.Count() % 64;
                    if (fillLen != 0)
                        listPacket.AddRange(Enumerable.Repeat((byte)0x00, fillLen));

                    return listPacket.ToArray();
                }

                return Array.Empty<byte>();
            }

            /// <summary>
            /// Builds the same 64-byte slice header as the screen chunks, followed by the slice
            /// bytes. For example, a 130,000-byte image sliced at offset 114,688 writes the total
            /// as 0x00 0x01 0xFB 0xD0 and a slice length of 15,312.
            /// </summary>
            static public byte[] GetScreenFramePayload(UInt16 nWidth, UInt16 nHeight, SimImageFormat stcFormat, UInt16 nFrameIndex, byte bytePackIndex, int nDataOffset, byte[] dImageData, int dImageDataLength)
            {
                var lstPayload = new List<byte>
                {
                    (byte) (nWidth / 256),
                    (byte) (nWidth % 256),
                    (byte) (nHeight / 256),
                    (byte) (nHeight % 256),
                };

                var imageDataTotalLen = dImageDataLength;;
                var imageDataLen = dImageDataLength - nDataOffset;
                if (imageDataLen > MaxImagePayloadSize)
                    imageDataLen = MaxImagePayloadSize;

                lstPayload.Add((byte) (imageDataTotalLen / (256 * 256 * 256)));
                lstPayload.Add((byte) ((imageDataTotalLen / (256 * 256)) & 0xFF));
                lstPayload.Add((byte) ((imageDataTotalLen / (256)) & 0xFF));
                lstPayload.Add((byte) ((imageDataTotalLen) & 0xFF));
                lstPayload.Add((byte) stcFormat);
                lstPayload.AddRange(Enumerable.Repeat((byte) 0, 2));

                lstPayload.Add((byte) (nFrameIndex / 256));
                lstPayload.Add((byte) (nFrameIndex & 0xFF));
                lstPayload.Add(bytePackIndex);

                lstPayload.Add((byte) ((imageDataLen / 256) & 0xFF));
                lstPayload.Add((byte) (imageDataLen & 0xFF));
                lstPayload.AddRange(Enumerable.Repeat((byte) 0, 48));

                lstPayload.AddRange(dImageData.Skip(nDataOffset).Take(imageDataLen));
                return lstPayload.ToArray();
            }
        }

        /// <summary>
        /// The byte written as the format field of each image slice header.
        /// </summary>
        public enum SimImageFormat
        {
            PNG = 0x10,
            JPEG = 0x11
        }
    }
}
