// Stand-in for iRacingSDK's data feed (outside assembly, no package): the iRacing memory map
// ("Local\IRSDKMemMapFileName", irsdk_defines.h layout) turned into DataSample objects, and the
// session YAML turned into SessionData.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using YamlDotNet.Serialization;

namespace iRacingSDK
{
    public class DataSample
    {
        public bool IsConnected { get; set; }
        public Telemetry Telemetry { get; set; }
        public SessionData SessionData { get; set; }
    }

    public static class DataFeed
    {
        public const string MemMapFileName = "Local\\IRSDKMemMapFileName";
        public const int HeaderSize = 112;
        public const int VarHeaderSize = 144;
        public const int StatusConnected = 1;

        /// <summary>
        /// Parses the session YAML; the text is cut at its first NUL (the game pads it). With
        /// failIfEmpty false an empty text gives an empty SessionData.
        /// </summary>
        public static SessionData DeserialiseSessionInfo(ref string sessionInfoString, int sessionInfoUpdate, bool failIfEmpty)
        {
            var text = (sessionInfoString ?? "").Split('\0')[0];
            sessionInfoString = text;
            if (string.IsNullOrWhiteSpace(text))
            {
                if (failIfEmpty) throw new InvalidDataException("Empty iRacing session info");
                return new SessionData { Raw = text, InfoUpdate = sessionInfoUpdate };
            }
            var typed = new DeserializerBuilder().IgnoreUnmatchedProperties().Build().Deserialize<SessionData>(text) ?? new SessionData();
            typed.Raw = text;
            typed.InfoUpdate = sessionInfoUpdate;
            typed.Dictionnary = new DeserializerBuilder().Build().Deserialize<Dictionary<object, object>>(text) ?? new Dictionary<object, object>();
            return typed;
        }

        /// <summary>
        /// Reads one sample out of the memory map's bytes: the latest of its telemetry buffers
        /// (highest tick count) and, when its update counter differs from lastSession's, the
        /// session YAML again. Null while the game is not connected.
        /// </summary>
        public static DataSample ReadSample(byte[] memory, SessionData lastSession)
        {
            if (memory == null || memory.Length < HeaderSize) return null;
            int Int(int offset) => BitConverter.ToInt32(memory, offset);
            var status = Int(4);
            if ((status & StatusConnected) == 0) return null;
            var sessionInfoUpdate = Int(12);
            var sessionInfoLen = Int(16);
            var sessionInfoOffset = Int(20);
            var numVars = Int(24);
            var varHeaderOffset = Int(28);
            var numBuf = Math.Min(Int(32), 4);

            var bufOffset = -1;
            var bestTick = int.MinValue;
            for (int i = 0; i < numBuf; i++)
            {
                var tick = Int(48 + i * 16);
                if (tick > bestTick)
                {
                    bestTick = tick;
                    bufOffset = Int(48 + i * 16 + 4);
                }
            }
            if (bufOffset < 0) return null;

            var telemetry = new Telemetry(numVars);
            for (int v = 0; v < numVars; v++)
            {
                var h = varHeaderOffset + v * VarHeaderSize;
                var type = Int(h);
                var offset = bufOffset + Int(h + 4);
                var count = Int(h + 8);
                var name = Encoding.ASCII.GetString(memory, h + 16, 32).Split('\0')[0];
                telemetry[name] = count == 1 ? ReadValue(memory, type, offset) : ReadArray(memory, type, offset, count);
            }

            var session = lastSession;
            if (session == null || session.InfoUpdate != sessionInfoUpdate)
            {
                var text = SessionText(memory, sessionInfoOffset, Math.Min(sessionInfoLen, memory.Length - sessionInfoOffset));
                session = DeserialiseSessionInfo(ref text, sessionInfoUpdate, false);
            }
            telemetry.SessionData = session;
            return new DataSample { IsConnected = true, Telemetry = telemetry, SessionData = session };
        }

        /// <summary>
        /// iRacing writes the YAML in ISO-8859-1 unless its app.ini asks for UTF-8; text that is
        /// valid UTF-8 is read as UTF-8, anything else as ISO-8859-1.
        /// </summary>
        private static string SessionText(byte[] memory, int offset, int length)
        {
            var end = Array.IndexOf(memory, (byte)0, offset, length);
            var count = end < 0 ? length : end - offset;
            try
            {
                return new UTF8Encoding(false, true).GetString(memory, offset, count);
            }
            catch (DecoderFallbackException)
            {
                return Encoding.GetEncoding("ISO-8859-1").GetString(memory, offset, count);
            }
        }

        private static int Size(int type) => type == 0 || type == 1 ? 1 : type == 5 ? 8 : 4;

        private static object ReadValue(byte[] m, int type, int offset)
        {
            switch (type)
            {
                case 0: return (char)m[offset];
                case 1: return m[offset] != 0;
                case 2: return BitConverter.ToInt32(m, offset);
                case 3: return BitConverter.ToInt32(m, offset);
                case 4: return BitConverter.ToSingle(m, offset);
                case 5: return BitConverter.ToDouble(m, offset);
                default: return null;
            }
        }

        private static Array ReadArray(byte[] m, int type, int offset, int count)
        {
            Array res;
            switch (type)
            {
                case 0: res = new char[count]; break;
                case 1: res = new bool[count]; break;
                case 2: case 3: res = new int[count]; break;
                case 4: res = new float[count]; break;
                case 5: res = new double[count]; break;
                default: return null;
            }
            for (int i = 0; i < count; i++)
            {
                res.SetValue(ReadValue(m, type, offset + i * Size(type)), i);
            }
            return res;
        }
    }
}
