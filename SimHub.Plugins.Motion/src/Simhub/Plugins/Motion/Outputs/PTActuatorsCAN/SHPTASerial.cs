/*
 * Drives motor controllers over a serial port by sending fixed 12-byte frames. Each command method
 * fills a fresh buffer from createbuffer, puts the node id, a header and often a little-endian
 * 32-bit value into bytes 1 to 9, and hands the frame to U_Transmit, which writes it without
 * waiting for a reply. Multi-step setup methods send several frames with a pause of at least 16 ms
 * between them, and they return the status of one frame only. Read methods go through
 * U_Transmit_Validation instead, which clears pending input, sends the request and collects a
 * reply of the same length within 50 ms. Serial_OpenPort must run before any command, since every
 * method uses the port it creates.
 */
using System;
using System.IO.Ports;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
	/// <summary>
	/// Implements the SerialCmdWrapperSDK overrides on one serial port. Send methods return
	/// U_Transmit's 1 once the bytes are written, because no reply is read for them. Read methods
	/// return 1 or 0, or a value, depending on whether the reply arrived in time.
	/// </summary>
	class SHPTASerial : SerialCmdWrapperSDK
	{
		/// <summary>
		/// Single port shared by every command. It is null until Serial_OpenPort runs, so calling a
		/// command first throws a NullReferenceException.
		/// </summary>
		private SHSerialPort mySerialPort;

        public void Serial_OpenPort(string port, int baud)
        {
            mySerialPort = new SHSerialPort(port, baud);
            mySerialPort.FreePort();
            mySerialPort.Open();
            // This timeout is what limits each blocking ReadByte in U_Transmit_Validation, and a
            // timeout there ends the exchange with -10.
            mySerialPort.ReadTimeout = 20;
        }

        public override int Serial_OpenPort(int  port, int baud)
        {
            // The number is turned into a COM name, so 3 opens "COM3". The result is 1 whenever
            // opening returns without throwing.
            Serial_OpenPort($"COM{port}", baud);
            return 1;
        }

        public override int Serial_ClosePort(int portNo)
        {
            (mySerialPort as IDisposable)?.Dispose();  
            return 1;
        }

        /// <summary>
        /// Length of every request frame, and of the reply when the output array comes from
        /// createbuffer.
        /// </summary>
        private const int len   = 12;
        private const byte Start= 0x06;
        private const byte ID   = 0x00;
        private const byte End_1= 0x0A;
        private const byte End_2= 0x0D;

        /// <summary>
        /// Returns a new array on each call, laid out as Start, ID, eight zero bytes at indexes 2
        /// to 9, then End_2 at index 10 and End_1 at index 11. Callers overwrite only bytes 1 to 9,
        /// so the markers stay in place, except in CMD_Restart_motor, which also clears byte 0.
        /// </summary>
        private byte[] createbuffer()
        {
            byte[] buffer = new byte[len] { Start, ID, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, End_2, End_1 };
            return buffer;
        }

        /// <summary>
        /// Bytes 2 to 5 form the header shared by the enable, disable, emergency-stop, start and
        /// stop frames; only bytes 6 and 7 differ between them. Here they are 0x0F and 0x00, the
        /// same frame PV_start_motor sends.
        /// </summary>
        public override int CMD_Enable_motor(int id)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x00;
            input_s[8] = 0;
            return U_Transmit(input_s);
        }
        /// <summary>
        /// Same header as CMD_Enable_motor; only byte 6 differs (0x07).
        /// </summary>
        public override int CMD_Disable_motor(int id)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x07;
            input_s[7] = 0x00;
            input_s[8] = 0;
            return  U_Transmit(input_s);
        }
        public override int CMD_Restart_motor(int id)
        {
            byte[] input_s = createbuffer();
            // This frame uses another layout. Byte 0, normally the start marker, and byte 1 are
            // set to zero, byte 2 carries 0x82, and the id moves to byte 3 instead of byte 1.
            input_s[0] = 0x00;
            input_s[1] = 0x00;
            input_s[2] = 0x82;
            input_s[3] = (byte)id;
            input_s[4] = 0x00;
            input_s[5] = 0x00;
            input_s[6] = 0x00;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            return U_Transmit(input_s);
        }
        /// <summary>
        /// Same frame as CMD_Enable_motor except for byte 6 (0x02).
        /// </summary>
        public override int CMD_Emergency_Stop_motor(int id)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x02;
            input_s[7] = 0x00;
            input_s[8] = 0;
            return U_Transmit(input_s);
        }

        /// <summary>
        /// Sends five frames in order: byte 6 set to 0x03 under one header, then the stop-style
        /// frame with byte 7 set to 0x01, then vel_target, accel and decel as 32-bit values.
        /// Sleep(1) runs between frames, so a call takes at least 64 ms. Only the status of the
        /// decel frame is returned.
        /// </summary>
        public override int PV_Set(int id, int vel_target, uint accel, uint decel)
        {
            int statu;
            byte[] input_s = createbuffer();

            input_s[1] = (byte)id;
            input_s[2] = 0x2F;
            input_s[3] = 0x60;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x03;
            U_Transmit(input_s);
            Sleep(1);
            // input_s is reused between frames, so any byte a step does not overwrite keeps the
            // previous frame's value. Here byte 9 is still the zero from createbuffer.
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x01;
            input_s[8] = 0;
            U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0xFF;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            // Little-endian split: vel_target 74565 (0x00012345) gives bytes 0x45, 0x23, 0x01,
            // 0x00. A negative value such as -1 gives four 0xFF bytes, because >> on int keeps the
            // sign and the cast keeps the low 8 bits.
            input_s[6] = (byte)(vel_target & 0xff);
            input_s[7] = (byte)((vel_target >> 8) & 0xff);
            input_s[8] = (byte)((vel_target >> 16) & 0xff);
            input_s[9] = (byte)((vel_target >> 24));
            U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x83;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            // accel is uint, so >> 24 shifts in zeros and byte 9 is its top byte without masking;
            // 0xFFFFFFFF gives four 0xFF bytes.
            input_s[6] = (byte)(accel & 0xff);
            input_s[7] = (byte)((accel >> 8) & 0xff);
            input_s[8] = (byte)((accel >> 16) & 0xff);
            input_s[9] = (byte)((accel >> 24));
            U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x84;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(decel & 0xff);
            input_s[7] = (byte)((decel >> 8) & 0xff);
            input_s[8] = (byte)((decel >> 16) & 0xff);
            input_s[9] = (byte)((decel >> 24));
            statu = U_Transmit(input_s);

            return statu;
        }

        private void Sleep(int v)
        {
            // The requested delay is raised to at least 16 ms, so every Sleep(1) in this class
            // pauses 16 ms or longer.
            Thread.Sleep(Math.Max((int)v, 16));
        }

        /// <summary>
        /// Writes the whole frame in one Write call, then flushes the base stream. oneAtAtime is
        /// reset to false first, so callers that pass true, such as PP_Abs_move, still get a single
        /// write. Returns 1 after writing; an exception from the port reaches the caller.
        /// </summary>
        private int  U_Transmit(byte[] input_s, bool oneAtAtime = false)
        {
            oneAtAtime = false;
            if (!oneAtAtime)
            {
                mySerialPort.Write(input_s);
                mySerialPort.BaseStream.Flush();
            }
            else
            {
                foreach (byte input_byte in input_s)
                {
                    mySerialPort.Write(new byte[] { input_byte }, 0, 1);
                }
            }
            return 1;
        }

        /// <summary>
        /// Request and response exchange used by the Get methods. It drops any waiting input, sends
        /// input_s, gathers exactly output_s.Length reply bytes and copies them into output_s in
        /// arrival order. It returns 0 on success, and -10 when a read throws (for example a
        /// ReadByte timeout) or when more than 50 ms have passed.
        /// </summary>
        private int  U_Transmit_Validation(int  v, byte[] input_s, byte[] output_s)
        {

            // This local shadows the len constant; with an output_s from createbuffer both are 12.
            var len = output_s.Length;

            // Clearing input first stops bytes left over from earlier traffic from being taken as
            // part of this reply.
            this.mySerialPort.DiscardInBuffer();
            this.mySerialPort.ReadExisting();

            this.mySerialPort.Write(input_s);
            mySerialPort.BaseStream.Flush();

            // 1 - start instant counter (Stopwatch)
            Stopwatch stopw = System.Diagnostics.Stopwatch.StartNew();


            List<byte> buffer_raw_recved = new List<byte>();
            Thread.Sleep(1);
            while (buffer_raw_recved.Count() < len)
            {
                try
                {
                    // Takes whatever is already buffered, capped at the bytes still missing, so
                    // the reply never grows past len. When nothing is buffered, the else branch
                    // blocks on ReadByte for up to the port's ReadTimeout.
                    var bytes_can_read = Math.Min(len - (buffer_raw_recved.Count()), this.mySerialPort.BytesToRead);
                    if (bytes_can_read >= 1)
                    {
                        byte[] buff = new byte[bytes_can_read];
                        this.mySerialPort.Read(buff, 0, bytes_can_read);
                        buffer_raw_recved.AddRange(buff);

                    }
                    else
                    {
                        // try to read at least 1 bytes by otherwize and wait for data
                        buffer_raw_recved.Add((byte)this.mySerialPort.ReadByte());
                    }
                }
                catch
                {
                    return -10;



                }

                // The elapsed check runs after every read, including the one that completes the
                // reply, so a full reply that arrives after 50 ms is still reported as -10.
                if (stopw.Elapsed.TotalMilliseconds > 50) // abort serial if taking too much time
                {
                    return -10;
                }
            }

            // Reached only once len bytes are collected, so indexes up to output_s.Length - 1 are
            // in range.
            for (int i = 0; i < output_s.Length; i++)
            {
                output_s[i] = buffer_raw_recved[i];
            }
            return 0;
        }

        /// <summary>
        /// Sends the same velocity frame as the third step of PV_Set and nothing else: no mode,
        /// enable or ramp frames, and no pause.
        /// </summary>
        public override int PV_Set_Vel(int id, int vel_target)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0xFF;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(vel_target & 0xff);
            input_s[7] = (byte)((vel_target >> 8) & 0xff);
            input_s[8] = (byte)((vel_target >> 16) & 0xff);
            input_s[9] = (byte)((vel_target >> 24));
            return U_Transmit(input_s); ;
        }

        /// <summary>
        /// Same bytes as CMD_Enable_motor.
        /// </summary>
        public override int PV_start_motor(int id)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x00;
            input_s[8] = 0;
            return U_Transmit(input_s); ;
        }

        /// <summary>
        /// Same frame as the PP, HM and PT stop methods and as the second step of PV_Set: byte 6 is
        /// 0x0F and byte 7 is 0x01.
        /// </summary>
        public override int PV_stop_motor(int id)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x01;
            input_s[8] = 0;
            return U_Transmit(input_s); ;
        }

        /// <summary>
        /// Sends vel_max, accel and decel as three 32-bit frames, pausing at least 16 ms after each
        /// of the first two. PP_Set calls it after its own two frames and ignores its result.
        /// </summary>
        private int PP_Set_NeiBu(int id, int vel_max, uint accel, uint decel)
        {
            int statu;
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x81;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(vel_max & 0xff);
            input_s[7] = (byte)((vel_max >> 8) & 0xff);
            input_s[8] = (byte)((vel_max >> 16) & 0xff);
            input_s[9] = (byte)(vel_max >> 24);
            U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x83;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(accel & 0xff);
            input_s[7] = (byte)((accel >> 8) & 0xff);
            input_s[8] = (byte)((accel >> 16) & 0xff);
            input_s[9] = (byte)(accel >> 24);
            U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x84;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(decel & 0xff);
            input_s[7] = (byte)((decel >> 8) & 0xff);
            input_s[8] = (byte)((decel >> 16) & 0xff);
            input_s[9] = (byte)(decel >> 24);
            statu = U_Transmit(input_s);

            return statu;
        }

        /// <summary>
        /// Sends the stop-style frame, then byte 6 set to 0x01 under the mode header that PV_Set
        /// and PT_Set also use, then the three PP_Set_NeiBu frames. The returned status is the
        /// second frame's. With five pauses, the call takes at least 80 ms.
        /// </summary>
        public override int PP_Set(int id, int vel_max, uint accel, uint decel)
        {
            int statu;
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x01;
            input_s[8] = 0x00;
            U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x2F;
            input_s[3] = 0x60;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x01;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            statu = U_Transmit(input_s);
            Sleep(1);
            PP_Set_NeiBu(id, vel_max, accel, decel);
            Sleep(1);
            return statu;
        }

        /// <summary>
        /// Writes pos_target, then at once a frame with byte 6 set to 0x7F under the shared control
        /// header, with no pause between them. The result is the second frame's status.
        /// </summary>
        public override int PP_Inc_move(int id, int pos_target)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x7A;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(pos_target & 0xff);
            input_s[7] = (byte)((pos_target >> 8) & 0xff);
            input_s[8] = (byte)((pos_target >> 16) & 0xff);
            input_s[9] = (byte)(pos_target >> 24);
            U_Transmit(input_s);


            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x7F;
            input_s[7] = 0x00;
            input_s[8] = 0;
            return U_Transmit(input_s); ;
        }

        /// <summary>
        /// Tracks one entry per node id byte, so every id that reaches the wire has an entry.
        /// </summary>
        private int[] lastMode = Enumerable.Repeat(-1, 256).ToArray();

        /// <summary>
        /// Always sends the pos_target frame. It sends the 0x3F control frame only when the
        /// lastMode entry for this id is not 0xa, and then sets that entry to 0.
        /// </summary>
        public override int PP_Abs_move(int id, int pos_target)
        {
            byte[] input_s = createbuffer();
            int statu = 0;
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x7A;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(pos_target & 0xff);
            input_s[7] = (byte)((pos_target >> 8) & 0xff);
            input_s[8] = (byte)((pos_target >> 16) & 0xff);
            input_s[9] = (byte)(pos_target >> 24);

             statu = U_Transmit(input_s, oneAtAtime: true);

            // The index is cast to byte, so ids wrap into 0 to 255 (id 257 uses entry 1) and the
            // 256-entry array is never indexed out of range.
            if (lastMode[(byte)id] != 0xa)
            {
                input_s[1] = (byte)id;
                input_s[2] = 0x2B;
                input_s[3] = 0x40;
                input_s[4] = 0x60;
                input_s[5] = 0x00;
                input_s[6] = 0x3F;
                input_s[7] = 0x00;
                input_s[8] = 0;
                statu = U_Transmit(input_s, oneAtAtime: true);
                lastMode[(byte)id] = 0;
            }

            return statu;
        }

        /// <summary>
        /// Same bytes as PV_stop_motor.
        /// </summary>
        public override int PP_stop_motor(int id)
        {

            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x01;
            input_s[8] = 0;
            return U_Transmit(input_s); ;
        }

        /// <summary>
        /// Sends the stop-style frame, a frame with byte 6 set to 0x06 under the mode header, then
        /// mode as a 32-bit value, then speed and accel_or_torque frames whose layout depends on
        /// mode. The result is the last frame's status. The call pauses at least 64 ms when mode is
        /// 0 and at least 80 ms otherwise.
        /// </summary>
        public override int HM_Set(int id, int vel_max, int low_vel_max, uint accel_or_torque, int mode)
        {
            int statu;
            byte[] input_s = createbuffer();

            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x01;
            input_s[8] = 0x00;
            statu = U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x2F;
            input_s[3] = 0x60;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x06;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            statu = U_Transmit(input_s);

            Sleep(1);

            input_s[1] = (byte)id;
            input_s[2] = 0x2F;
            input_s[3] = 0x98;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(mode & 0xff);
            input_s[7] = (byte)((mode >> 8) & 0xff);
            input_s[8] = (byte)((mode >> 16) & 0xff);
            input_s[9] = (byte)(mode >> 24);
            statu = U_Transmit(input_s);
            Sleep(1);


            // Mode 0 sends vel_max and accel_or_torque under the same two headers PT_Set uses for
            // vel_max and torque, with byte 5 set to zero.
            if (mode == 0)
            {
                input_s[1] = (byte)id;
                input_s[2] = 0x23;
                input_s[3] = 0x7F;
                input_s[4] = 0x60;
                input_s[5] = 0x00;
                input_s[6] = (byte)(vel_max & 0xff);
                input_s[7] = (byte)((vel_max >> 8) & 0xff);
                input_s[8] = (byte)((vel_max >> 16) & 0xff);
                input_s[9] = (byte)(vel_max >> 24);

                statu = U_Transmit(input_s);
                Sleep(1);

                input_s[1] = (byte)id;
                input_s[2] = 0x23;
                input_s[3] = 0x71;
                input_s[4] = 0x60;
                input_s[5] = 0x00;
                input_s[6] = (byte)(accel_or_torque & 0xff);
                input_s[7] = (byte)((accel_or_torque >> 8) & 0xff);
                input_s[8] = (byte)((accel_or_torque >> 16) & 0xff);
                input_s[9] = (byte)((accel_or_torque >> 24));

                statu = U_Transmit(input_s);
            }
            else
            {
                // Any other mode sends vel_max and low_vel_max under one header, with byte 5 set
                // to 0x01 and 0x02 respectively, then accel_or_torque under a third header.
                input_s[1] = (byte)id;
                input_s[2] = 0x23;
                input_s[3] = 0x99;
                input_s[4] = 0x60;
                input_s[5] = 0x01;
                input_s[6] = (byte)(vel_max & 0xff);
                input_s[7] = (byte)((vel_max >> 8) & 0xff);
                input_s[8] = (byte)((vel_max >> 16) & 0xff);
                input_s[9] = (byte)(vel_max >> 24);

                statu = U_Transmit(input_s);
                Sleep(1);

                input_s[1] = (byte)id;
                input_s[2] = 0x23;
                input_s[3] = 0x99;
                input_s[4] = 0x60;
                input_s[5] = 0x02;
                input_s[6] = (byte)(low_vel_max & 0xff);
                input_s[7] = (byte)((low_vel_max >> 8) & 0xff);
                input_s[8] = (byte)((low_vel_max >> 16) & 0xff);
                input_s[9] = (byte)(low_vel_max >> 24);

                statu = U_Transmit(input_s);
                Sleep(1);

                input_s[1] = (byte)id;
                input_s[2] = 0x23;
                input_s[3] = 0x9A;
                input_s[4] = 0x60;
                input_s[5] = 0x00;
                input_s[6] = (byte)(accel_or_torque & 0xff);
                input_s[7] = (byte)((accel_or_torque >> 8) & 0xff);
                input_s[8] = (byte)((accel_or_torque >> 16) & 0xff);
                input_s[9] = (byte)((accel_or_torque >> 24));

                statu = U_Transmit(input_s);
            }



            return statu;


        }

        /// <summary>
        /// Like the enable frame, but byte 6 is 0x1F.
        /// </summary>
        public override int HM_start_motor(int id)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x1F;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            return U_Transmit(input_s);
        }
        public override int HM_stop_motor(int id)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x01;
            input_s[8] = 0x00;
            return U_Transmit(input_s);
        }

        /// <summary>
        /// Sends byte 6 set to 0x04 under the mode header, then vel_max and torque as 32-bit
        /// values, then the enable frame. Three pauses of at least 16 ms come before the last
        /// frame, which has none after it. Returns the last frame's status.
        /// </summary>
        public override int PT_Set(int id, int vel_max, int torque)
        {
            int statu;
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2F;
            input_s[3] = 0x60;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x04;
            statu = U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x7F;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(vel_max & 0xff);
            input_s[7] = (byte)((vel_max >> 8) & 0xff);
            input_s[8] = (byte)((vel_max >> 16) & 0xff);
            input_s[9] = (byte)(vel_max >> 24);
            U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x71;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = (byte)(torque & 0xff);
            input_s[7] = (byte)((torque >> 8) & 0xff);
            input_s[8] = (byte)((torque >> 16) & 0xff);
            input_s[9] = (byte)(torque >> 24);
            U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            statu = U_Transmit(input_s);
            return statu;
        }

        /// <summary>
        /// Repeats the first and last frames of PT_Set, without the vel_max and torque frames,
        /// pausing once between them.
        /// </summary>
        public override int PT_start_motor(int id)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2F;
            input_s[3] = 0x60;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x04;
            U_Transmit(input_s);
            Sleep(1);
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            return U_Transmit(input_s);
        }

        public override int PT_stop_motor(int id)
        {
            byte[] input_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x2B;
            input_s[3] = 0x40;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x0F;
            input_s[7] = 0x01;
            input_s[8] = 0x00;
            return U_Transmit(input_s);
        }

        /// <summary>
        /// Sends a request to node 0 and builds a 32-bit value from reply bytes 6 to 9, with byte 6
        /// lowest. The cast to ushort keeps only bytes 6 and 7, so bytes 0x34, 0x12, 0x56, 0x00
        /// give 0x1234. A failed exchange also returns 0, the same as a status of zero.
        /// </summary>
        public override ushort Get_ALL_Enable_Status()
        {
            byte[] input_s = createbuffer();
            byte[] output_s = createbuffer();
            input_s[1] = 0x00;
            input_s[2] = 0x40;
            input_s[3] = 0x01;
            input_s[4] = 0x30;
            input_s[5] = 0x00;
            input_s[6] = 0x00;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            int statu = U_Transmit_Validation(0, input_s, output_s);
            if (statu != 0)
            {
                return 0;
            }
            else
            {
                return (ushort)((output_s[9] << 24) + (output_s[8] << 16) + (output_s[7] << 8) + (output_s[6]));
            }
        }
        /// <summary>
        /// Same exchange and conversion as Get_ALL_Enable_Status; only byte 3 of the request
        /// differs (0x02).
        /// </summary>
        public override ushort Get_ALL_Reached_Status()
        {
            byte[] input_s = createbuffer();
            byte[] output_s = createbuffer();
            input_s[1] = 0x00;
            input_s[2] = 0x40;
            input_s[3] = 0x02;
            input_s[4] = 0x30;
            input_s[5] = 0x00;
            input_s[6] = 0x00;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            int statu = U_Transmit_Validation(0, input_s, output_s);
            if (statu != 0)
            {
                return 0;
            }
            else
            {
                return (ushort)((output_s[9] << 24) + (output_s[8] << 16) + (output_s[7] << 8) + (output_s[6]));
            }
        }
        /// <summary>
        /// Same again with byte 3 set to 0x03; a failed read returns 0 here too.
        /// </summary>
        public override ushort Get_ALL_Err_Status()
        {
            byte[] input_s = createbuffer();
            byte[] output_s = createbuffer();
            input_s[1] = 0x00;
            input_s[2] = 0x40;
            input_s[3] = 0x03;
            input_s[4] = 0x30;
            input_s[5] = 0x00;
            input_s[6] = 0x00;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            int statu = U_Transmit_Validation(0, input_s, output_s);
            if (statu != 0)
            {
                return 0;
            }
            else
            {
                return (ushort)((output_s[9] << 24) + (output_s[8] << 16) + (output_s[7] << 8) + (output_s[6]));
            }
        }

        /// <summary>
        /// On success, sets pos_read and returns 1. On failure, returns 0 and leaves pos_read
        /// unchanged.
        /// </summary>
        public override int GetPosition(int id, ref int pos_read)
        {
            byte[] input_s = createbuffer();
            byte[] output_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x40;
            input_s[3] = 0x64;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x00;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            int statu = U_Transmit_Validation(0, input_s, output_s);
            if (statu != 0)
            {
                return 0;
            }
            else
            {

                // Byte 9 shifted by 24 lands in the sign bit of int, so reply bytes FF FF FF FF at
                // 6 to 9 give -1, and 0x10, 0x27, 0x00, 0x00 give 10000.
                pos_read = (output_s[9] << 24) + (output_s[8] << 16) + (output_s[7] << 8) + (output_s[6]);
                return 1;
            }
        }
        public override int GetMotorStatus(int id, ref int motor_status)
        {
            byte[] input_s = createbuffer();
            byte[] output_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x40;
            input_s[3] = 0x41;
            input_s[4] = 0x60;
            input_s[5] = 0x00;
            input_s[6] = 0x00;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            int statu = U_Transmit_Validation(0, input_s, output_s);
            if (statu != 0)
            {
                return 0;
            }
            else
            {
                // Only bytes 6 and 7 are used, and the result is masked with 0x1D0F; bytes 0x37
                // and 0x16 give 0x1637 & 0x1D0F = 0x1407.
                motor_status = ((output_s[7] << 8) + (output_s[6])) & 0x1D0F;
                return 1;
            }
        }

        public override int GetVersions(int id, ref int Ver)
        {
            byte[] input_s = createbuffer();
            byte[] output_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x40;
            input_s[3] = 0x01;
            input_s[4] = 0x20;
            input_s[5] = 0x01;
            input_s[6] = 0x00;
            input_s[7] = 0x00;
            input_s[8] = 0x00;
            int statu = U_Transmit_Validation(0, input_s, output_s);
            if (statu != 0)
            {
                return 0;
            }
            else
            {
                // Builds a 16-bit value from reply byte 6 (low) and byte 7 (high); bytes 8 and 9
                // are ignored. On failure, Ver is left unchanged.
                Ver = (output_s[7] << 8) + (output_s[6]);
                return 1;
            }
        }

        /// <summary>
        /// Writes Status as a 32-bit little-endian value and reads no reply, so the result is
        /// U_Transmit's 1.
        /// </summary>
        public override int LED_Set(int id, int Status)
        {
            int statu;
            byte[] input_s = createbuffer();
            byte[] output_s = createbuffer();
            input_s[1] = (byte)id;
            input_s[2] = 0x23;
            input_s[3] = 0x03;
            input_s[4] = 0x20;
            input_s[5] = 0x14;
            input_s[6] = (byte)(Status & 0xff);
            input_s[7] = (byte)((Status >> 8) & 0xff);
            input_s[8] = (byte)((Status >> 16) & 0xff);
            input_s[9] = (byte)(Status >> 24);
            statu = U_Transmit(input_s);
            return statu;
        }

    }
}
