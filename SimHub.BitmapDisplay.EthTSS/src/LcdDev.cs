/*
 * Adds display commands on top of the Ethernet link, each sent as a SendReg packet with its own
 * register code. Init reuses a working connection when the handshake succeeds and otherwise runs
 * the full setup, closing the socket on failure. Queries such as SD card space and file size read
 * their answer back through GetRevData. Uploads and full-frame images follow a command packet with
 * a chunked SocketWrite.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net.Sockets;

namespace SimHub.BitmapDisplay.EthTSS
{
    class LcdDev:EthernetDev
    {
        public int version { get; set; }
        public long SdCardRoom { get; set; }
        public int RomRoom { get; set; }

        #region public

        public LcdDev()
        {
            SdCardRoom = 0;
            RomRoom = 50;
        }

        #region Ethernet TSS 
        public bool Init(int waitCt = 3)
        {
            // CheckInite runs first, so a device that already answers skips adapter setup and
            // reconnection. RunInite is tried only when the handshake fails.
            if (CheckInite() || RunInite(waitCt))
            {
                return true;
            }
            else
            {
                Close();
                return false;
            }
        }
        public void StopApp()//|0x82
        {
            SendReg(0x82, 1, null);
        }
        public void Shutdown()
        {
            // The socket is closed right after the command, so Init must run again before any
            // further commands.
            SendReg(0x83, 1, null);
            Close();
        }
        public void Reboot()
        {
            SendReg(0x84, 1, null);
            Close();
        }

        #endregion

        #region usb tss

        public void QuerrySdCard()
        {
            SendReg(0x64, 1, null);
            string revStr = GetRevData();
            if (revStr != "")
            {
                // The reply must be plain digits: Int64.Parse throws otherwise, and nothing here
                // catches it.
                SdCardRoom = Int64.Parse(revStr);
                Console.WriteLine("sd card:" + SdCardRoom.ToString() + "MB");
            }
        }


        public async Task<bool> CheckFileExit(string fileName)
        {
            for (int i = 0; i < 3; i++)
            {
                if (GetFileSize(fileName) > 0)
                {
                    return true;
                }
                await Task.Delay(500);
            }
            return false;
        }

        public int GetFileSize(string fileName, bool toMb = false)
        {
            try
            {
                byte[] ArrayData = Encoding.ASCII.GetBytes(fileName);
                SendReg(0x6e, fileName.Length, ArrayData);
                string strData;
                strData = GetRevData();
                if (strData.Length < 2)
                {
                    return 0;
                }
                // Expects a reply like "size:2048" ending in a NUL character, which gives 2048.
                // Without a NUL, IndexOf returns -1, Substring throws, and the catch returns 0.
                string str = strData.Substring(0, strData.IndexOf("\0")).Replace("size:", "");
                int fileSize = 0;
                int.TryParse(str, out fileSize);
                if (fileSize == 0)
                {
                    return 0;
                }
                if (toMb)
                {
                    // Integer division then +1: 3,000,000 bytes gives 2 + 1 = 3, and exactly
                    // 1,048,576 bytes gives 2.
                    fileSize = fileSize / 1024 / 1024 + 1;
                }
                return fileSize;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public async Task SendFile(string localFilePath, string targetFilePath)
        {
            FileStream pReadStream = File.OpenRead(localFilePath);
            byte[] buffer = new byte[pReadStream.Length];
            pReadStream.Read(buffer, 0, (int)pReadStream.Length);
            pReadStream.Close();
            //追加文件长度信息
            byte[] data = new byte[targetFilePath.Length + 4];
            byte[] tempData = Encoding.ASCII.GetBytes(targetFilePath);
            Array.Copy(tempData, data, tempData.Length);
            for (int i = 0; i < 4; i++)
                data[tempData.Length + i] = (byte)((buffer.Length) >> (i * 8) & 0xFF);
            SendReg(0x6f, targetFilePath.Length, data);
            await Task.Delay(20);
            SocketWrite(buffer, 0, buffer.Length, 128 * 1024, true);
            Console.WriteLine(DateTime.Now);
        }

        #endregion
        public void ShowFullImage(byte[] data, int length)
        {
            // The header carries data.Length while length bytes are streamed, and a 10 ms pause
            // separates the header from the pixel stream.
            SendReg(0xc8, data.Length, null);
            Thread.Sleep(10);
            SocketWrite(data, 0, length, 128 * 1024);
        }

        public void SetBrightness(byte level)
        {
            SendReg(0x7b, 1, new byte[] { level});
        }
        public void SetSocketTimeout(byte second)
        {
            SendReg(0x7c, 1, new byte[] { second });
        }
        public void StopVideoPlay()
        {
            SendReg(0X79, 1, null);
        }
        public void StartVideoPlay(string fileName)
        {
            SendReg(0x82, 1, null);
        }
        public void DelCips()
        {
            SendReg(0x65, 1, null);
        }

        /// <summary>
        /// Up to 3 tries: sends register 0x65, waits 1 s plus up to 900 ms in GetRevData, and
        /// succeeds when the reply contains "inch7tn". Any exception gives false.
        /// </summary>
        public bool CheckConnect()
        {
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    SendReg(0x65, 1, null);
                    Thread.Sleep(1000);  
                    string strData = GetRevData();
                    if (strData != null && strData.Contains("inch7tn"))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public void Sleep()
        {
            // Only dims the screen to 0 and stops video; the connection stays open.
            SetBrightness(0);
            StopVideoPlay();
        }
        #endregion
    }
}
