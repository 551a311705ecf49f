/*
 * Builds the byte commands sent to a YawVR device over TCP and turns the device's TCP replies into
 * updates on a YawVRStatus. A command is a one-byte code, sometimes followed by a 4-byte integer
 * or text; some go through the NetworkStream, others straight to the socket through
 * SendTCPMessage. ReceiveTCPData blocks reading the stream and hands each read to
 * ProcessTCPMessage, which picks a handler from the first byte and copies fields into the status,
 * raising its change events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using SimHub.Motion;

namespace SimHub.Plugins.Motion.Outputs.YawVR
{
    public class YawVRTCPPRotocol
    {
        /// <summary>
        /// The limit goes in as four bytes from IntToByteArray at offset 1; a 5-byte reply with the
        /// same code updates YawLimit in ProcessTCPMessage.
        /// </summary>
        public static void SetYawLimit(NetworkStream TcpStream, int limit)
        {
            byte[] buff = new byte[5] { 0x70, 0x00, 0x00, 0x00, 0x00 };
            Helpers.IntToByteArray(limit).CopyTo(buff, 1);
            TcpStream.Write(buff, 0, 5);
        }

        public static void GetSimulatorParams(YawVRStatus yawVRStatus, NetworkStream TcpStream)
        {
            // The flag is armed before writing so a reply handled by ReceiveTCPData cannot be
            // processed ahead of it.
            yawVRStatus.WaitingForAllParams = true;
            TcpStream.Write(new byte[] { 0xf6 }, 0, 1);
        }

        public static void GetSystemInfo(TcpClient tcpClient)
        {
            byte[] buff = new byte[] { 0xD4 };
            SendTCPMessage(tcpClient, buff);
        }

        public static void SendCheckInMessage(NetworkStream TcpStream, UdpClient udpClient, string softWareName)
        {
            // Encoding.ASCII yields one byte per character, so the name exactly fills the bytes
            // after the 4-byte port. The UDP client must already be bound, otherwise LocalEndPoint
            // is null and reading Port throws.
            byte[] buff = new byte[5 + softWareName.Length];

            buff[0] = 0x30;
            Helpers.IntToByteArray(((IPEndPoint)udpClient.Client.LocalEndPoint).Port).CopyTo(buff, 1);
            Encoding.ASCII.GetBytes(softWareName).CopyTo(buff, 5);

            TcpStream.Write(buff, 0, buff.Length);
        }

        public static void SendStateRequest(TcpClient tcpClient)
        {
            if (tcpClient != null)
            {
                try
                {
                    // Four requests go out with 10 ms pauses before the last two; any exception,
                    // including those SendTCPMessage lets through, is swallowed here.
                    SendTCPMessage(tcpClient, new byte[] { 0xE5 });
                    SendTCPMessage(tcpClient, new byte[] { 0xE4 });
                    System.Threading.Thread.Sleep(10);
                    SendTCPMessage(tcpClient, new byte[] { 0xB0 });
                    System.Threading.Thread.Sleep(10);
                    SendTCPMessage(tcpClient, new byte[] { 0xF6 });
                }
                catch (Exception)
                {

                }

            }
        }

        /// <summary>
        /// Returns true without sending when the client is disconnected, and false only for
        /// SocketException; other exceptions reach the caller.
        /// </summary>
        private static bool SendTCPMessage(TcpClient tcpClient, byte[] bytes)
        {
            try
            {
                if (tcpClient.Connected)
                {
                    tcpClient.Client.Send(bytes);
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static void SendStart(NetworkStream TcpStream)
        {
            TcpStream.Write(new byte[] { 0xA1 }, 0, 1);
        }
        public static void SendStop(NetworkStream TcpStream)
        {
            TcpStream.Write(new byte[] { 0xA2 }, 0, 1);
        }
        public static void SendExit(NetworkStream TcpStream)
        {
            TcpStream.Write(new byte[] { 0xA3 }, 0, 1);
        }

        public static void ProcessTCPMessage(byte[] tcpBuffer, int bytes, YawVRStatus yawVRStatus)
        {
            YawVRStatus status = yawVRStatus;
            // Each call handles one read as one message whose code is its first byte; codes not
            // listed are ignored.
            switch (tcpBuffer[0])
            {
                //Player login to game
                case 0x31:
                    break;
                //Get parameters
                case 0x32: //Response
                    // Offsets are read without checking bytes; YawDevice must be non-null because
                    // its DeviceType decides whether the yaw return float at 26 and vibration
                    // limit at 32 are read too.
                    if (status.WaitingForAllParams)
                    {
                        status.Power = tcpBuffer[4];
                        status.PitchLimitF = tcpBuffer[13];
                        status.PitchLimitB = tcpBuffer[9];
                        status.RollLimit = tcpBuffer[17];
                        status.YawLimit = Helpers.ReadInt(tcpBuffer, 19); //int
                        status.HasYawLimit = tcpBuffer[24] == 0x01;
                        status.HasVibration = tcpBuffer[31] == 0x01;
                        if (status.YawDevice.DeviceType == DeviceType.YAW2)
                        {
                            status.YawReturn = Helpers.ReadSingle(tcpBuffer, 26);
                            status.VibrationLimit = tcpBuffer[32];
                        }
                        status.WaitingForAllParams = false;
                    }
                    else
                    {
                        status.Power = tcpBuffer[4];
                    }
                    break;
                //Set parameters
                case 0x40: //Response                    
                    // A 13-byte reply is the code plus three 4-byte integers: back pitch at 1,
                    // front pitch at 5, roll at 9. The byte casts keep only the low 8 bits, so 300
                    // becomes 44.
                    if (bytes == 13)
                    {
                        int PitchLimitF = Helpers.ByteArrayToInt(tcpBuffer, 5);
                        int PitchLimitB = Helpers.ByteArrayToInt(tcpBuffer, 1);
                        int RollLimit = Helpers.ByteArrayToInt(tcpBuffer, 9);
                        status.PitchLimitF = (byte)PitchLimitF; 
                        status.PitchLimitB = (byte)PitchLimitB; 
                        status.RollLimit = (byte)RollLimit; 
                    }
                    break;
                case 0x61: //Response
                    break;
                //Set has yaw limit
                case 0x62: //Response
                    if (bytes == 2)
                    {
                        bool hasYawLimit = (Helpers.ByteArrayToBool(tcpBuffer, 1));
                        status.HasYawLimit = hasYawLimit;
                    }
                    break;
                case 0x63: //Response
                    break;
                //Set Yaw return rate
                case 0x64: //Response
                    if (bytes == 5)
                    {
                        float yawReturn = Helpers.ByteArrayToFloat(tcpBuffer, 1);
                        status.YawReturn = yawReturn;
                    }
                    break;
                //Set yaw limit rate
                case 0x70: //Response
                    if (bytes == 5)
                    {
                        int limit = Helpers.ByteArrayToInt(tcpBuffer, 1);
                        // The uint cast turns a negative integer into a large positive one, so -1
                        // becomes 4294967295 before widening to double.
                        status.YawLimit = (uint)limit;
                    }
                    break;
                //Get system info
                case 0xD4:
                    break;
                //Get temperatures
                case 0xE4: //Reponse
                        // Bytes 1 to 3 become whole-number temperatures, then the maximum is
                        // recomputed so MaxTemp reflects them.
                        status.temps[0] = tcpBuffer[1];
                        status.temps[1] = tcpBuffer[2];
                        status.temps[2] = tcpBuffer[3];
                    status.CalculateMaxTemperature();
                    break;
                //Set device info
                case 0xE5: //Response
                    break;
                //Camera setting
                case 0xE6: //Response
                    break;
                case 0xE7: //Response
                    break;
            }
        }

        public static void ReceiveTCPData(YawVRStatus status, TcpClient TcpClient, NetworkStream TcpStream)
        {
            // One buffer is reused for every read, so ProcessTCPMessage must finish with the data
            // before the next Read overwrites it.
            Byte[] tcpBuffer = new byte[1024];
            try
            {
                while (TcpClient?.Connected == true)
                {
                    try
                    {
                        // Blocks until data comes; a read returning 0 bytes means the peer
                        // closed the connection, so the loop ends.
                        int bytes = TcpStream.Read(tcpBuffer, 0, tcpBuffer.Length);
                        if (bytes == 0)
                        {
                            break;
                        }

                        ProcessTCPMessage(tcpBuffer, bytes, status);
                    }
                    catch(System.IO.IOException)
                    {
                        //Drop because we were most likely closing the program
                    }
                    catch (Exception ex)
                    {
                        // Other errors, such as a null YawDevice on a parameter reply, are logged
                        // and the loop moves on to the next read.
                        MotionLogging.Current.Error("Could not process Yaw packet");
                    }



                }

            }
            catch (Exception)
            {
            }
        }
    }
}
