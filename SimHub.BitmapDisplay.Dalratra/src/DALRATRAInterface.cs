/*
 * Drives a USB display board through libusb control, bulk and interrupt transfers on a shared
 * static LibUsbWindows instance. GetInstanceInfos reads a screen code and a board code, matches
 * them against an ordered model table and sets feature flags from the firmware version. Callers
 * then use those models to size frame buffers and build draw headers, clear the screen, set the
 * backlight and read touch points. LED colours go to an I2C device: each write is a vendor 0xb5
 * request carrying the payload, followed by a one-byte 0xb6 read. Chunk size comes from
 * MAX_I2C_PACK, so SetLedPack should run before InitLeds or RefreshLeds.
 */
using log4net;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Core;
using SimHub.LibUsbNative.Interop;
using SimHub.LibUsbNative.Interop.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using LibUsbStatus = SimHub.LibUsbNative.Interop.Result;

namespace SimHub.BitmapDisplay.Dalratra
{
	public class DALRATRAInterface
	{
		/// <summary>
		/// 7-bit I2C device address used by every LED register write in this class.
		/// </summary>
		private static readonly Byte I2C_IS31BL = 0x74;
		/// <summary>
		/// List order matters because lookups take the first match, so entries with a code must
		/// stay ahead of null-code entries of the same version; for example, version 5 with code 3
		/// picks D500FPC931A-A, while version 5 with code 7 falls through to the Generic 5" entry.
		/// </summary>
		private static readonly List<DALRATRAModel> KnownModels = new List<DALRATRAModel>()
		{
			new DALRATRAModel(5, code: 0xFFFFFFFF, "SLM5.0-81FPC-A", width: 854, height: 480, margin: 320),
			new DALRATRAModel(5, code: 0, "D500FPC9373-C", width: 854, height: 480, margin: 320),
			new DALRATRAModel(5, code: 3, "D500FPC931A-A", width: 854, height: 480),
			new DALRATRAModel(5, null, "Generic 5\"", width: 854, height: 480, margin: 320), // 854x480 is called 800x480 by Dalratra, but actually has a wider bitmap and a 320 pixels margin where the backlight illuminates.
			new DALRATRAModel(0x304, null, "D430FPC9316-A", width: 800, height: 480, touchmode: true),
			new DALRATRAModel(4, 0x2, "DALRATRA-4NDNV7B", width: 800, height: 480),
			new DALRATRAModel(4, 0xC, "DALRATRA-4INCH-SQUARE-SCREEN", width: 480, height: 480),
			new DALRATRAModel(0x807, 0xD, "DALRATRA-7.85IN-SNAKE", width: 1280, height: 400),

			new DALRATRAModel(8, 0xB, "DALRATRA-7.0IN-SCREEN", width: 1024, height: 600, flip: true, leds: new ReverseLandscapeTouchProcessor()),
			new DALRATRAModel(4, null, "TOSHIBA-2122", width: 800, height: 480),
			new DALRATRAModel(0x0B04, 0xFFFFFFFF, "D397FPC9367-B", width: 800, height: 480),
			new DALRATRAModel(0x104, 0xFFFFFFFF, "DJN-1922", width: 800, height: 480),
			new DALRATRAModel(0x104, 1, "SLM4.0-33FPC-A", width: 800, height: 480),
			new DALRATRAModel(0x104, 2, "DALRATRA-4NDNV10B", width: 800, height: 480),
			new DALRATRAModel(0x403, null, "DALRATRA-3.4INCH-R-SCREEN", width: 800, height: 800, margin: 0, touchmode: false, flip: false, leds: new Touch180TouchProcessor(), true, hwFlipTarget: BoardModel.MPRO),
			new DALRATRAModel(0xA, null, "DALRATRA-10IN-SCREEN", width: 1024, height: 600, margin: 0, touchmode: false, flip: true, leds: new LandscapeTouchprocessor(), true, variant: 1),
			new DALRATRAModel(0x7, null, "D680FPC930G-A", width: 800, height: 480, flip: true, leds: new LandscapeTouchprocessor(), minPartialUpdatesVersion: "0.20"),
			new DALRATRAModel(0, null, "Generic", width: 800, height: 480), // 800x480 but no margins.
		};

		private static LibUsbWindows LibUsbWindows = new LibUsbWindows();
		/// <summary>
		/// Largest payload, in bytes, of one I2C write. It stays 16 until SetLedPack changes it,
		/// and 59 is the most that fits the 64-byte frame after its 4-byte header.
		/// </summary>
		private byte MAX_I2C_PACK { get; set;  } = 16;

		public void SetLedPack(BoardModel model) 
		{
			// V7B boards take 16-byte I2C packs; every other board model takes 59.
			MAX_I2C_PACK = model == BoardModel.V7B ? (Byte)16 : (Byte)59;
		}

		public void ClearScreen(IntPtr deviceHandle, DALRATRAModel model)
		{
			// full frame buffer
			byte[] bitmap_cmd = GetBitmapStreamCommandHeader(model);

			// Sized with the margin included, e.g. 854*480*2+320 = 820160 bytes; all of them are
			// zero.
			byte[] empty_buffer = new byte[GetBufferSize(model)];

			// The 6-byte stream header has to go out before the bulk pixel data on endpoint 0x02.
			CheckResult(LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xb0, 0, 0, bitmap_cmd, 6, 200));

			LibUsbWindows.libusb_bulk_transfer(deviceHandle, 0x02, empty_buffer, model.Width * model.Height * 2, out Int32 dataLen, 4000);
		}

		public void Flip(IntPtr deviceHandle, DALRATRAModel model) 
		{
			if (model.HWFlipTarget != null) 
			{
				byte[] flip_cmd = new byte[8]
				{
					0x00,
					0x36,
					0x02,
					0x00, 0x00, 0x00, 0x00,
					0x00
				};
				// Byte 6 is the only non-fixed byte of the command and ends up as 0x01.
				flip_cmd[6] = 0x01;

				CheckResult(LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xb0, 0, 0, flip_cmd, 8, 200));
			}

		}

		/// <summary>
		/// libusb returns negative values for errors and non-negative byte counts on success, so
		/// only negative results throw.
		/// </summary>
		public void CheckResult(LibUsbStatus result)
		{
			if (result < 0)
			{
				throw new Exception("DALRATRA USB connection lost : Check USB cable, EMI, USB HUBs, make sure to use an USB2.0 port. Communication error code :" + result.ToString());
			}
		}

		public void QuitSleep(IntPtr deviceHandle)
		{
			byte[] cmd = new byte[2] { 0x00, 0x29 };
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xb0, 0, 0, cmd, 2, 2000);
		}

		/// <summary>
		/// Reads the screen code, then the board code, then (only for MPRO boards) the firmware
		/// string, and folds them into one info record. Each feature flag defaults to false and
		/// stays false if the version cannot be parsed.
		/// </summary>
		public DALRATRAInstanceInfo GetInstanceInfos(IntPtr deviceHandle)
		{
			uint version = get_screen(deviceHandle);
			uint boardVer = get_version(deviceHandle);

			uint simplifiedcode = boardVer;
			if (simplifiedcode == 0xFF) // Only hardware code 0
			{
				simplifiedcode = 0xFFFFFFFF;
			}

			// Keeps only the low 16 bits, e.g. 0x00010304 becomes 0x0304, for the looser lookup
			// passes.
			uint simplifiedVersion = version & 0xFFFF;

			// Lookup order: exact version and code, then the low 16 bits of the version with the
			// same code, then the exact version with a null code, then the low 16 bits with a null
			// code, then the Generic entry (version 0). For example, 0x00010304 falls back to
			// 0x0304. The first match in list order wins.
			DALRATRAModel model = KnownModels.FirstOrDefault(i => i.Version == version && i.Code == simplifiedcode) ??
								KnownModels.FirstOrDefault(i => i.Version == simplifiedVersion && i.Code == simplifiedcode) ??
								KnownModels.FirstOrDefault(i => i.Version == version && i.Code == null) ??
								KnownModels.FirstOrDefault(i => i.Version == simplifiedVersion && i.Code == null) ??
								KnownModels.FirstOrDefault(i => i.Version == 0x0000);

			// The raw board code is used here, not the remapped one, so 0xFF counts as MPRO unless
			// the matched model supplies its own board model.
			BoardModel boardModel = model.BoardModel ?? GetBoardModel(boardVer);

			string fw  = boardModel == BoardModel.MPRO ? get_firwareversion(deviceHandle) : null;

			bool allowLz4 = false;
			bool allowPartialUpdates = false;

			if (fw != null && boardModel == BoardModel.MPRO)
			{
				try
				{
					// LZ4 needs firmware 0.22 or later.
					allowLz4 = new DalratraVersionParser(fw).CompareToVersion("0.22") >= 0;
				}
				catch (Exception)
				{
				}

				try
				{
					// Partial updates need 0.15 or later, and also the model's own minimum when it
					// has one; for example, D680FPC930G-A needs 0.20.
					allowPartialUpdates = new DalratraVersionParser(fw).CompareToVersion("0.15") >= 0;
					if (allowPartialUpdates && model.MinimumPartialUpdatesVersion != null) 
					{
						allowPartialUpdates = new DalratraVersionParser(fw).CompareToVersion(model.MinimumPartialUpdatesVersion) >= 0;
					}
				}
				catch (Exception)
				{
				}
			}

			// Codes are formatted as uppercase hex with at least two digits, e.g. 0x304 becomes
			// "304" and 5 becomes "05".
			return new DALRATRAInstanceInfo {
				Screen = version.ToString("X2"), Version = boardVer.ToString("X2"), Model = model, BoardModel = boardModel, FirmwareVersion = fw, AllowPartialUpdates = allowPartialUpdates, AllowLZ4 = allowLz4
			};
		}

		private BoardModel GetBoardModel(uint code) 
		{
			// Codes 0 to 2 and 0xFFFFFFFF map to V7B; anything else, such as 0xB, maps to MPRO.
			return code is <= 0x02 or 0xFFFFFFFF ? BoardModel.V7B : BoardModel.MPRO;
		}

		/// <summary>
		/// The 0xb5 request sends the query, 0xb6 reads a one-byte status into buf[0] and 0xb7
		/// reads five bytes. The same buffer is reused, so the request bytes are overwritten by the
		/// reply.
		/// </summary>
		private uint get_screen(IntPtr deviceHandle)
		{
			byte[] buf = [0x51, 0x02, 0x04, 0x1f, 0xfc];
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xb5, 0, 0, buf, 5, 200);
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0xc0, 0xb6, 0, 0, buf, 1, 200);
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0xc0, 0xb7, 0, 0, buf, 5, 200);
			// Bytes 1 to 4 of the reply are read as a uint in host byte order; byte 0 is skipped.
			return BitConverter.ToUInt32(buf, 1);
		}

		private uint get_version(IntPtr deviceHandle)
		{
			// GET PCBVERSION(0x0c) {81, 02, 04, 1f, 248}, Board Version
			byte[] buf = [0x51, 0x02, 0x04, 0x1f, 0xf8];
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xb5, 0, 0, buf, 5, 200);
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0xc0, 0xb6, 0, 0, buf, 1, 200);
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0xc0, 0xb7, 0, 0, buf, 5, 200);
			return BitConverter.ToUInt32(buf, 1);
		}

		private String get_firwareversion(IntPtr deviceHandle)
		{
			try
			{
				// Firmware version check.
				var buf = new byte[64 * 2];
				Byte command = 0xA0;
				LibUsbWindows.libusb_control_transfer(deviceHandle, 0xc0, command, 0, 0, buf, 64, 200);

				// Up to 64 bytes come back; the unused rest of the buffer stays zero.
				var fw = System.Text.Encoding.ASCII.GetString(buf);
				if (fw.StartsWith("v"))
				{
					// Keeps the text before the first comma without the leading 'v', e.g.
					// "v0.22,..." gives "0.22". Replies not starting with 'v', and transfer
					// exceptions, give null.
					return fw.Split(',')[0].Trim().TrimStart('v').Trim();
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		public String GetScreenId(IntPtr deviceHandle)
		{
			// GET_SCREEUN_ID {81 02 08 1f 240}, Unique screen ID. Up to 8 bytes.
			byte[] cmd = new byte[5] { 0x51, 0x02, 8, 0x1f, 0xf0 };
			byte[] buf = new byte[9];
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xb5, 0, 0, cmd, 5, 100);
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0xc0, 0xb6, 0, 0, cmd, 1, 100);
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0xc0, 0xb7, 0, 0, buf, 9, 100);
			// Skips reply byte 0 and returns the other eight as dash-separated hex pairs, e.g.
			// "01-A2-...".
			return BitConverter.ToString(buf, 1);
		}

		public void SetBacklight(IntPtr deviceHandle, int backlight)
		{
			// Legacy Firmwares 
			byte[] backlight_cmd = new byte[8] { 0x0, 0x51, 0x2, 0x00, 0x00, 0x00, 0x00, 0x00 };
			// Only the low 8 bits are sent, e.g. 300 becomes 44.
			backlight_cmd[6] = (byte)backlight;
			LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xb0, 0, 0, backlight_cmd, 8, 2000);
		}

		public Tuple<bool, BitmapTouchPoint[]> GetTouchPoints(IntPtr deviceHandle, DALRATRAModel model)
		{
			var data = new byte[128];

			// Polls interrupt endpoint 0x81 with a 50 ms timeout.
			var result = LibUsbWindows.libusb_interrupt_transfer(deviceHandle, 0x81, data, data.Length, out _, 50);

			// A timeout returns (false, empty); any other negative result throws in CheckResult. A
			// successful read returns true even when no points pass the filters below.
			if (result != LibUsbStatus.Timeout)
			{
				CheckResult(result);

				// data[2] holds the reported point count, capped here at two records.
				var maxTouchPoints = Math.Min((int)data[2], 2);
				List<BitmapTouchPoint> touchPoints = new();

				for (var i = 0; i < maxTouchPoints; i++)
				{
					int offset = 3 + (i * 6); // Each record is 6 bytes
					var (x, y, state, id) = TouchDecoder.ReadPoint(data, offset);

					// Only ids 0 and 1 are kept, and only type 0 (Press) or 2 (Move); other types
					// are dropped.
					if (id < 2)
					{
						if (state == 0 || state == 2)
						{
							byte weight = data[offset + 4];
							BitmapTouchPointState tpState = state == 0 ? BitmapTouchPointState.Press : BitmapTouchPointState.Move;
							// Axes are swapped and x is mirrored; e.g. on an 800-wide model raw
							// (100, 50) becomes (750, 100). Weight 255 maps to 1.0.
							touchPoints.Add(new BitmapTouchPoint(id, new System.Drawing.Point(model.Width - y, x), tpState, weight / 255f));
						}
					}
				}

				return Tuple.Create(true, touchPoints.ToArray());
			}

			return Tuple.Create(false, Array.Empty<BitmapTouchPoint>());
		}

		/// <summary>
		/// Two bytes per pixel plus the model margin, e.g. 800*480*2+0 = 768000 for the Generic
		/// model.
		/// </summary>
		public int GetBufferSize(DALRATRAModel model)
		{
			return model.Width * model.Height * 2 + model.Margin;
		}

		public byte[] GetBitmapStreamCommandHeader(DALRATRAModel model)
		{
			var pixBytes = model.Width * model.Height * 2;
			// Bytes 2 to 4 hold the 24-bit pixel byte count, low byte first; 854*480*2 = 819840 =
			// 0x0C8280 gives 0x80, 0x82, 0x0C. The margin is not counted.
			return new byte[6] { 0x00, 0x2C, (byte)(pixBytes & 0xFF), (byte)((pixBytes >> 8) & 0xFF), (byte)((pixBytes >> 16) & 0xFF), 0x00 };
		}

		public byte[] GetPartialDrawCommand(Int32 width, Int32 height, Int32 x, Int32 y)
		{
			var pixBytes = width * height * 2;
			// The first six bytes follow the full-frame header but count only the rectangle; then
			// come x, y, width and height as 16-bit little-endian values. For example, 100x50 at
			// (10, 20) counts 10000 bytes = 0x2710.
			return new byte[14] { 0x00, 0x2C, (byte)(pixBytes & 0xFF), (byte)((pixBytes >> 8) & 0xFF), (byte)((pixBytes >> 16) & 0xFF), 0x00, 
				(byte)(x & 0xFF), (byte)((x >> 8) & 0xFF), (byte)(y & 0xFF), (byte)((y >> 8) & 0xFF), (byte)(width & 0xFF), (byte)((width >> 8) & 0xFF), (byte)(height & 0xFF), (byte)((height >> 8) & 0xFF) 
			};
		}



		// ##############################################################

		// Led support

		unsafe int v2s_i2c_write_reg8_byte(IntPtr deviceHandle, byte addr, byte reg, byte d)
		{
			// Passes the address of the local byte as a one-byte payload.
			return v2s_i2c_write_reg8(deviceHandle, addr, reg, &d, 1);
		}

		/// <summary>
		/// Returns the payload size on success or the negative libusb code of whichever transfer
		/// failed; payloads larger than MAX_I2C_PACK are refused with -1 before anything is sent.
		/// </summary>
		unsafe int v2s_i2c_write_reg8(IntPtr deviceHandle, byte addr, byte reg, byte* d, byte size)
		{
			byte[] buff = new byte[64];
			if (size > MAX_I2C_PACK)
			{
				return -1;
			}

			// Frame header: device address, payload length plus one for the register byte, a zero
			// byte, then the start register; the payload follows at offset 4.
			buff[0] = addr;
			buff[1] = (byte)(1 + size);
			buff[2] = 0;
			buff[3] = (byte)(reg & 0xFF);

			// Copy 'size' bytes of 'd' to buff starting at offset 4
			fixed (byte* pBuff = buff)
			{
				Native.memcpy((IntPtr)(pBuff + 4), (IntPtr)d, (UIntPtr)size);

				var result = (int)LibUsbWindows.libusb_control_transfer(deviceHandle, 0x40, 0xb5, 0, 0, buff, (ushort)(4 + size), 100);
				if (result < 0)
				{
					return result;
				}

				// The one-byte 0xb6 read follows each 0xb5 write, as in the other request
				// sequences here.
				result = (int)LibUsbWindows.libusb_control_transfer(deviceHandle, 0xc0, 0xb6, 0, 0, buff, 1, 100);
				if (result < 0)
				{
					return result;
				}
				return size;
			}
		}

		/// <summary>
		/// Splits a long write into MAX_I2C_PACK chunks, moving the start register forward with the
		/// data; e.g. 18 bytes at register 0 with a pack of 16 become 16 bytes at 0x00 and 2 at
		/// 0x10. Return codes of the chunks are not checked.
		/// </summary>
		unsafe void v2s_i2c_write_reg8s(IntPtr deviceHandle, byte addr, byte reg, byte* d, byte size)
		{
			byte done = 0;
			while (done < size)
			{
				// The counter is a byte, so size is limited to 255.
				int trans = Math.Min(size - done, MAX_I2C_PACK);
				v2s_i2c_write_reg8(deviceHandle, addr, (byte)(reg + done), d + done, (byte)trans);
				done += (byte)trans;
			}
		}

		public unsafe void InitLeds(IntPtr deviceHandle)
		{
			// Led setup
			v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0xfd, 0x0b);
			// Register 0x0a is written 0, then 1 after a 1 ms pause.
			v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0x0a, 0);
			System.Threading.Thread.Sleep(1);
			v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0x0a, 1);
			v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0x00, 1);
			v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0x01, 0);
			v2s_i2c_write_reg8_byte(deviceHandle, I2C_IS31BL, 0xfd, 0x00);

			// Page 0
			for (uint i = 0x00; i <= 0xb4; i += 0x10)
			{
				// Twelve 16-byte zero writes cover registers 0x00 to 0xBF. 16 is within both pack
				// limits, so none is refused.
				var buff = new byte[16];
				fixed (byte* p = buff)
				{
					v2s_i2c_write_reg8(deviceHandle, I2C_IS31BL, (byte)i, p, (byte)buff.Length);
				}
			}
			{
				var buff = Enumerable.Repeat((byte)0xFF, 18).ToArray();
				fixed (byte* p2 = buff)
				{
					// 18 bytes may exceed the pack limit, so the write is split into chunks.
					v2s_i2c_write_reg8s(deviceHandle, I2C_IS31BL, 0x00, p2, (byte)buff.Length);
				}
			}
		}

		public unsafe void RefreshLeds(IntPtr deviceHandle, List<System.Drawing.Color> colors, int ledCount)
		{
			byte[] rgb = new byte[ledCount * 3];
			for (int i = 0; i < ledCount; i++)
			{
				// Missing colours take default(Color), whose R, G and B are 0, so LEDs past the
				// end of the list are sent as black.
				var color = colors.ElementAtOrDefault(i);
				rgb[i * 3] = color.R;
				rgb[i * 3 + 1] = color.G;
				rgb[i * 3 + 2] = color.B;
			}

			fixed (byte* p3 = rgb)
			{
				// RGB triplets are written starting at register 0x24; e.g. 6 LEDs give 18 bytes.
				v2s_i2c_write_reg8s(deviceHandle, I2C_IS31BL, (byte)0x24, p3, (byte)rgb.Length);
			}
		}

		public class TouchDecoder
		{
			/// <summary>
			/// Decodes one touch point from the 6-byte TPOINT structure.
			/// Layout:
			/// Byte0: [3:0]=X high 4 bits, [7:6]=TYPE (2 bits)
			/// Byte1: X low 8 bits
			/// Byte2: [3:0]=Y high 4 bits, [7:4]=ID (4 bits)
			/// Byte3: Y low 8 bits
			/// </summary>
			/// <param name="data">Raw byte buffer containing the USB packet.</param>
			/// <param name="offset">Start offset for this touch point.</param>
			/// <returns>x, y, type, id</returns>
			public static (int x, int y, int type, int id) ReadPoint(byte[] data, int offset)
			{
				// The record is 6 bytes, but only the first four are read here; for example,
				// b0=0x41 and b1=0x2C give type 1 and x = 0x12C = 300.
				byte b0 = data[offset + 0];
				byte b1 = data[offset + 1];
				byte b2 = data[offset + 2];
				byte b3 = data[offset + 3];

				// --- X ---
				int xHigh = b0 & 0x0F;         // bits 0..3
				int type = (b0 >> 6) & 0x03;   // bits 6..7
				int x = (xHigh << 8) | b1;

				// --- Y ---
				int yHigh = b2 & 0x0F;
				int id = (b2 >> 4) & 0x0F;
				int y = (yHigh << 8) | b3;

				return (x, y, type, id);
			}

			/// <summary>
			/// Prints both record slots to the console without checking the point count in cmd[2],
			/// so stale slots print as well if their id is below 2.
			/// </summary>
			public static void ParseTouch(byte[] cmd, int width, int height)
			{
				int TP_offset = 3; // first touchpoint begins at cmd[3]

				for (int i = 0; i < 2; i++) // support for 2 touchpoints
				{
					var (x, y, type, id) = ReadPoint(cmd, TP_offset + i * 6);

					// Extract weight and misc
					byte weight = cmd[TP_offset + i * 6 + 4];
					byte misc = cmd[TP_offset + i * 6 + 5];

					if (id < 2)
					{
						string[] typeNames = { "PRESS", "HOVER", "DRAG" };
						// Type 3 has no name and prints as UNKNOWN.
						string typeStr = type < typeNames.Length ? typeNames[type] : "UNKNOWN";

						Console.WriteLine($"{id}:{typeStr} ({x}, {y}) weight={weight} misc={misc}");
					}
				}
			}
		} 

		/// <summary>
		/// Cdecl imports from the C runtime DLL; memcpy copies the I2C payload into the pinned
		/// frame buffer.
		/// </summary>
		internal class Native
		{
			[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

			[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
			public static extern IntPtr memset(IntPtr dest, Int32 c, Int32 byteCount);
		}
	}
}
