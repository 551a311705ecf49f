/*
 * Sets up and runs the TCP link to the display. RunInite first configures a matching USB network
 * adapter through WMI with a static address, gateway and metric, and waits for the address to
 * appear. SocketConnect then opens the socket with a timeout and starts a receive thread, and
 * finally CheckInite performs a handshake. Commands go out through SendReg as fixed 1024-byte
 * packets written by SocketWrite, while replies come back as text that SocketRec stores in
 * revBuffer and GetRevData polls and clears. The connect result and its wait event are static, so
 * every instance shares them.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;

using System.Management;


namespace SimHub.BitmapDisplay.EthTSS
{
    class EthernetDev
    {
        #region member variable
        /// <summary>
        /// Written by CallBackMethod and read by SocketConnect. It is also cleared after a
        /// successful connect, by Close, and when SocketRec sees "offsocket".
        /// </summary>
        private static bool IsConnectionSuccessful = false;
        private static Exception socketexception;
        /// <summary>
        /// Created unsignalled and reset before each connect attempt, so WaitOne waits for that
        /// attempt's callback before IsConnectionSuccessful decides the result.
        /// </summary>
        private static ManualResetEvent TimeoutObject = new ManualResetEvent(false);
        private Socket ClientSocket;
        /// <summary>
        /// Holds only the latest chunk of text from SocketRec. Each receive overwrites it and
        /// GetRevData empties it after reading, so a reply not polled before the next chunk arrives
        /// is lost.
        /// </summary>
        public string revBuffer = "";
        private Thread RecThread;
        private static string statuStr = "chs_ips_7inch";
        /// <summary>
        /// Size of every SendReg packet and the default SocketWrite chunk size.
        /// </summary>
        private static int bulk = 1024;
        private static int port = 9734;
        private static string targetIp = "192.168.149.197";
        private static string sourceIp = "192.168.149.196";
        private static string maskIp = "255.255.255.0";

        /// <summary>
        /// Loop flag for SocketRec, cleared when the screen sends "offsocket" or closes the link.
        /// </summary>
        private bool isReceiving;

        public string RomInfo { get; set; }
        #endregion

        #region setEnvironment
        /// <summary>
        /// Returns true at once if the matching adapter's first address, gateway and subnet already
        /// equal the configured values. Otherwise it applies them and waits for the host to report
        /// the address. Returns false when no IP-enabled adapter matches, when the address does not
        /// appear in time, or when any exception is thrown, including one from reading the
        /// adapter's address arrays.
        /// </summary>
        public bool SetNetCard()
        {
            try
            {
                // Query system for network adapter configuration
                ManagementClass query = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection queryCollection = query.GetInstances();

                foreach (ManagementObject mo in queryCollection)
                {
                    if ((bool)mo["IPEnabled"])
                    {
                        string description = mo["Description"].ToString();
                        Console.WriteLine(description);
                        //realtek USB FE Family Controller
                        if (description.Replace(" ", "").ToLower().Contains("realtekusbfefamilycontroller"))
                        {
                            // Only the first entry of each array is compared, so extra addresses
                            // on the adapter do not change the result.
                            if (sourceIp == ((string[])mo["IPAddress"])[0] &&
                                ((string[])mo["DefaultIPGateway"])[0] == targetIp &&
                                ((string[])mo["IPSubnet"])[0] == maskIp)
                            {
                                return true;
                            }
                            Console.WriteLine("card found!");
                            ManagementBaseObject newIP = mo.GetMethodParameters("EnableStatic");

                            //设置IP地址和子网掩码；
                            newIP["IPAddress"] = new string[] { sourceIp };
                            newIP["SubnetMask"] = new string[] { maskIp };

                            // WMI return values here and below are only printed, not checked.
                            // Success is judged solely by the address polling loop that follows.
                            ManagementBaseObject setIP = mo.InvokeMethod("EnableStatic", newIP, null); //设置IP或子网掩码；
                            if (setIP != null)
                            {
                                Console.WriteLine(setIP["returnvalue"].ToString());
                            }


                            //设置网关
                            ManagementBaseObject SetGateway = mo.GetMethodParameters("SetGateways");
                            SetGateway["DefaultIPGateway"] = new string[] { targetIp };
                            SetGateway["GatewayCostMetric"] = new string[] { "100" };
                            ManagementBaseObject Gatewayresult = mo.InvokeMethod("SetGateways", SetGateway, null);
                            if (Gatewayresult != null)
                            {
                                Console.WriteLine(Gatewayresult["returnvalue"].ToString());
                            }

                            //设置跃点数
                            ManagementBaseObject Connection = mo.GetMethodParameters("SetIPConnectionMetric");
                            Connection["IPConnectionMetric"] = 100;
                            var ConnectionResult = mo.InvokeMethod("SetIPConnectionMetric", Connection, null);
                            if (ConnectionResult != null)
                            {
                                Console.WriteLine(ConnectionResult["returnvalue"].ToString());
                            }
                            //修改值10s-最大
                            for (int i = 0; i < 10; i++)
                            {
                                Thread.Sleep(1000);
                                IPAddress[] addressList = Dns.GetHostAddresses(Dns.GetHostName());
                                //遍历IP地址集合
                                foreach (IPAddress address in addressList)
                                {
                                    if (address.ToString().Contains(sourceIp))
                                    {
                                        return true;
                                    }
                                }
                            }
                            Console.WriteLine("SetNetCard failed Time out ");
                            return false;

                        }
                    }
                }
                // Reached only when no IP-enabled adapter's description matches.
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("SetNetCard:"+e.Message);
                return false;
            }
        }
        /// <summary>
        /// Handshake: up to 3 times, sends register 0x01 and waits through GetRevData (about 900 ms
        /// at most) for a reply containing statuStr. Returns false at once when there is no
        /// connected socket, so Init can call it cheaply before any setup. Socket errors are caught
        /// and give false.
        /// </summary>
        public bool CheckInite()
        {
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    if (ClientSocket == null || ClientSocket.Connected == false)
                    {
                        return false;
                    }
                    SendReg(0x01, 1, null);
                    RomInfo = GetRevData();
                    if (RomInfo.Contains(statuStr))
                    {
                        return true;
                    }

                }
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("check eth connect failed:" + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Each of waitCt rounds configures the adapter and, if that succeeds, tries a 3000 ms
        /// connect. Rounds after the first wait 1 s, and a failed adapter setup adds 3 s. With
        /// waitCt = 3 and the adapter never matching, the pauses alone are 3 + 1 + 3 + 1 + 3 = 11 s
        /// before false is returned.
        /// </summary>
        public bool RunInite(int waitCt)
        {
            bool connectFlg = false;
            for (int i = 0; i < waitCt; i++)
            {
                if (i > 0)
                {
                    Thread.Sleep(1000);
                }
                if (SetNetCard())
                {
                    if (SocketConnect(3000))
                    {
                        connectFlg = true;
                        break;
                    }
                }
                else
                {
                    Thread.Sleep(3000);
                    Console.WriteLine("SetNetCard failed"); 
                }
                Console.WriteLine("SetNetCard cnt:" + i);
            }
            if (!connectFlg)
            {
                return false;
            }
            // After connecting, the result comes from up to 3 handshakes, each preceded by a 1 s
            // pause.
            for (int i = 0; i < 3; i++)
            {
                Thread.Sleep(1000);
                if (CheckInite())
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Socket
        /// <summary>
        /// Builds one 1024-byte packet: byte 0 is reg, bytes 1–2 hold a fixed value high byte
        /// first, bytes 3–6 hold length high byte first, data is copied from offset 10, and all
        /// other bytes are zero. For a full frame, length 2,457,600 = 0x00258000 gives bytes 00 25
        /// 80 00. Data longer than 1014 bytes does not fit, and Array.Copy throws.
        /// </summary>
        public void SendReg(int reg, int length, byte[] data = null)
        {
            // 10057 is the Winsock not-connected error, so callers get a SocketException before
            // anything is written.
            if (ClientSocket == null || !ClientSocket.Connected)
                throw new System.Net.Sockets.SocketException(10057);/* WSAENOTCONN.*/
            int byteLen = 0xEF69;
            byte[] sendData = new byte[bulk];
            sendData[0] = (byte)reg;
            sendData[1] = (byte)(byteLen >> 8 & 0xff);
            sendData[2] = (byte)(byteLen & 0xFF);
            sendData[3] = (byte)((length & 0xFF000000) >> 24);
            sendData[4] = (byte)((length & 0x00FF0000) >> 16);
            sendData[5] = (byte)((length & 0x0000FF00) >> 8);
            sendData[6] = (byte)(length & 0x000000FF);
            if ((data != null))
            {
                Array.Copy(data, 0, sendData, 10, data.Length);
            }
            SocketWrite(sendData, 0, sendData.Length);
        }
        /// <summary>
        /// Creates a new socket on each call, replacing any earlier ClientSocket, and waits up to
        /// timeoutMSec for CallBackMethod. A failure and a timeout both surface as an exception
        /// that is caught, logged and turned into false.
        /// </summary>
        public bool SocketConnect(int timeoutMSec)
        {
            try
            {
                Console.WriteLine("new socker ");
                IPAddress IPAdr = IPAddress.Parse(targetIp);
                ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint EPhost = new IPEndPoint(IPAdr, port);
                ClientSocket.SendBufferSize = 10240;
                ClientSocket.SendTimeout = 3000;
                ClientSocket.NoDelay = true;
                Console.WriteLine(ClientSocket.Handle);
                TimeoutObject.Reset();
                ClientSocket.BeginConnect(EPhost, new AsyncCallback(CallBackMethod), ClientSocket);
                Thread.Sleep(100); //防止由CallBackMethod 设置事件过快，WaitOne提前返回问题
                // Both tests are needed: WaitOne is true whenever the callback ran, including
                // after a failed connect, and false only when the timeout elapsed.
                if ((TimeoutObject.WaitOne(timeoutMSec, false)) && (IsConnectionSuccessful == true))
                {
                    Console.WriteLine("SocketConnect OK:");
                    // The receive thread starts only after a confirmed connection and runs
                    // SocketRec on this instance's socket.
                    RecThread = new Thread(SocketRec);
                    RecThread.Start();
                    // Reset so that the shared flag cannot report success for the next attempt
                    // before that attempt's callback runs.
                    IsConnectionSuccessful = false;
                    return true;
                }
                else
                {
                    throw new TimeoutException("TimeOut Exception");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SocketConnect failed:" + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Checks revBuffer three times, 300 ms apart, and returns the first non-empty text after
        /// clearing it. Returns an empty string, never null, when nothing arrived within about 900
        /// ms.
        /// </summary>
        public string GetRevData()
        {
            for (int i = 0; i < 3; i++)
            {
                Thread.Sleep(300);
                string str = revBuffer;
                if ((str != null) && str.Length > 0)
                {
                    revBuffer = "";
                    return str;
                }
            }
            return "";
        }
        /// <summary>
        /// Runs until the screen sends "offsocket", the connection is closed by the remote side,
        /// or a socket error other than 10060 (timeout) happens; a timeout just keeps looping.
        /// </summary>
        private void SocketRec()
        {
            try
            {
                isReceiving = true;
                // Receives at most 100 bytes at a time, so a longer reply arrives in pieces and
                // only the last piece stays in revBuffer.
                Byte[] recBuffer = new byte[100];
                while (isReceiving)
                {
                    try
                    {
                        int byteRec = ClientSocket.Receive(recBuffer, recBuffer.Length, 0);
                        if (byteRec > 0)
                        {
                            revBuffer = Encoding.UTF8.GetString(recBuffer, 0, byteRec);
                            Console.WriteLine("rev:" + revBuffer);
                            if (revBuffer.Contains("offsocket"))
                            {
                                isReceiving = false;
                                IsConnectionSuccessful = false;
                                Console.WriteLine("rev thread exit");
                                break;
                            }
                        }
                        else
                        {
                            // A receive of zero bytes means the remote side closed the connection,
                            // which ends the loop.
                            isReceiving = false;
                            break;
                        }
                    }
                    catch (SocketException ex)
                    {
                        int errorCode = ex.ErrorCode;
                        if (errorCode == 10060)
                            continue;
                        else
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SocketRev failed:" + e.Message);
                isReceiving = false;
            }
        }
        /// <summary>
        /// Sends len bytes from offset in buffSize pieces, shrinking buffSize to len when it is
        /// larger. Once another full piece would run past len, the remainder is sent and the loop
        /// ends. For len 2,457,600 and buffSize 131,072, 18 full pieces (2,359,296 bytes) go out,
        /// then the final 98,304. When len is an exact multiple of buffSize, the last send has zero
        /// bytes.
        /// </summary>
        public void SocketWrite(byte[] data, int offset, int len, int buffSize = 1024, bool needProgessBar = false)
        {
            int sendLen = 0;
            if (buffSize > len)
            {
                buffSize = len;
            }
            while (sendLen < len)
            {
                ClientSocket.Send(data, offset + sendLen, buffSize, System.Net.Sockets.SocketFlags.None);
                sendLen += buffSize;
                if (sendLen + buffSize > len)
                {
                    ClientSocket.Send(data, offset + sendLen, len - sendLen, System.Net.Sockets.SocketFlags.None);
                    break;
                }
            }
        }
        /// <summary>  
        /// 关闭Socket连接  
        /// </summary>  
        public void Close()
        {
            try
            {
                if (ClientSocket == null)
                {
                    return;
                }
                // Shutdown is attempted only on a connected socket. The socket is then closed,
                // disposed and set to null, so SendReg and CheckInite afterwards see no
                // connection.
                if (ClientSocket.Connected)
                {
                    ClientSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                }
                ClientSocket.Close();
                ClientSocket.Dispose();
                ClientSocket = null;
                IsConnectionSuccessful = false;
            }
            catch (Exception e)
            {
                Console.WriteLine("Close Socket:" + e.Message);
                isReceiving = false;
            }
        }

        /// <summary>
        /// Runs when BeginConnect completes. EndConnect throws if the connection failed, which
        /// leaves the flag false and stores the exception. The finally block signals the event in
        /// every case, so SocketConnect stops waiting as soon as the attempt ends either way.
        /// </summary>
        private static void CallBackMethod(IAsyncResult asyncresult)
        {
            try
            {
                IsConnectionSuccessful = false;
                Socket socketclient = (Socket)asyncresult.AsyncState;
                Console.WriteLine(socketclient.Handle);
                if (socketclient != null)
                {
                    socketclient.EndConnect(asyncresult);
                    IsConnectionSuccessful = true;
                }
            }
            catch (Exception e)
            {
                IsConnectionSuccessful = false;
                socketexception = e;
            }
            finally
            {
                TimeoutObject.Set();
            }
        }
        #endregion
    }
}
