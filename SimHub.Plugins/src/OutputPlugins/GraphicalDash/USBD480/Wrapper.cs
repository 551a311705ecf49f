/*
 * Declares the native entry points of USBD480_lib.dll and the structures passed to them. A caller
 * counts the displays, fills a DisplayInfo for each index with the configuration call, and opens
 * one. It then passes that same DisplayInfo by reference to the drawing, touch and brightness
 * calls, and finally to close. Several overloads bind one native entry point to different buffer
 * types (uint[], byte[] or IntPtr), so either managed arrays or a raw pointer such as locked
 * bitmap memory can be passed. Every call returns an int; the display manager treats a result
 * above 0 as success for opening and full-screen drawing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.USBD480
{
	public static class Wrapper
	{
		/// <summary>
		/// Members take ordinal values from 0 in declaration order, and that number is what
		/// DrawRect and DrawLine receive as pf.
		/// </summary>
		public enum PIXEL_FORMAT
		{
			PF_1BPP,
			PF_1BPP_DS,
			PF_2BPP,
			PF_4BPP,
			PF_8BPP,
			PF_16BPP_RGB565,
			PF_16BPP_BGR565,
			PF_32BPP,
			PF_RGB565,
			PF_BGR565,
			PF_RGBA32,
			PF_BGRA32
		}

		/// <summary>
		/// Filled by USBD480_GetTouchReport; the Reserved array is marshaled as six inline bytes
		/// after the other fields.
		/// </summary>
		public struct TouchReport
		{
			public ushort X;

			public ushort Y;

			public ushort Z1;

			public ushort Z2;

			public byte Pen;

			public byte Pressure;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			private byte[] Reserved;
		}

		public struct DisplayInfo
		{
			public uint Width;

			public uint Height;

			public uint PixelFormat;

			/// <summary>
			/// Name and SerialNumber are fixed-size character arrays stored inline in the structure
			/// rather than as references.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Name;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] SerialNumber;

			public uint Handle;

			public uint Version;

			/// <summary>
			/// Drops every NUL character instead of stopping at the first one, so any characters
			/// after a NUL are kept, and an all-NUL array gives an empty string. The array must
			/// have been filled by the configuration call; on a default DisplayInfo it is null and
			/// Select throws.
			/// </summary>
			public string GetSerialNumber()
			{
				return string.Concat(SerialNumber.Select(j =>
					j == '\0' ? "" : j.ToString()));
			}
		}

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_GetNumberOfDisplays")]
		public static extern int USBD480_GetNumberOfDisplays();

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_GetDisplayConfiguration")]
		public static extern int USBD480_GetDisplayConfiguration(uint index, ref DisplayInfo di);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_SetTouchMode")]
		public static extern int USBD480_SetTouchMode(ref DisplayInfo di, uint touchMode);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_GetTouchPosition")]
		public static extern int USBD480_GetTouchPosition(ref DisplayInfo di, ref uint x, ref uint y);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_GetTouchReport")]
		public static extern int USBD480_GetTouchReport(ref DisplayInfo di, ref TouchReport touch);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_Open")]
		public static extern int USBD480_Open(ref DisplayInfo di, uint flags);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_Close")]
		public static extern int USBD480_Close(ref DisplayInfo di);

		/// <summary>
		/// Three overloads share this entry point; the IntPtr form passes memory that the caller
		/// must keep valid for the whole call, such as locked bitmap bits.
		/// </summary>
		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawFullScreenRGBA32")]
		public static extern int USBD480_DrawFullScreenRGBA32(ref DisplayInfo di, uint[] fb);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawFullScreenRGBA32")]
		public static extern int USBD480_DrawFullScreenRGBA32(ref DisplayInfo di, byte[] fb);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawFullScreenRGBA32")]
		public static extern int USBD480_DrawFullScreenRGBA32(ref DisplayInfo di, IntPtr fb);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawFullScreen")]
		public static extern int USBD480_DrawFullScreen(ref DisplayInfo di, byte[] fb);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawFullScreen")]
		public static extern int USBD480_DrawFullScreen(ref DisplayInfo di, IntPtr fb);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawFullScreenBGRA32")]
		public static extern int USBD480_DrawFullScreenBGRA32(ref DisplayInfo di, uint[] fb);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawFullScreenBGRA32")]
		public static extern int USBD480_DrawFullScreenBGRA32(ref DisplayInfo di, byte[] fb);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawFullScreenBGRA32")]
		public static extern int USBD480_DrawFullScreenBGRA32(ref DisplayInfo di, IntPtr fb);

		/// <summary>
		/// x, y, width and height select the region to draw, and pf tells the library how to read
		/// fb.
		/// </summary>
		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawRect")]
		public static extern int USBD480_DrawRect(ref DisplayInfo di, uint[] fb, uint x, uint y, uint width,
			uint height, PIXEL_FORMAT pf);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawRect")]
		public static extern int USBD480_DrawRect(ref DisplayInfo di, IntPtr fb, uint x, uint y, uint width, uint height,
			PIXEL_FORMAT pf);

		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_DrawLine")]
		public static extern int USBD480_DrawLine(ref DisplayInfo di, uint[] fb, uint pos, uint size, PIXEL_FORMAT pf);

		/// <summary>
		/// The display manager passes 0 to turn the backlight off, and otherwise passes its
		/// luminosity setting.
		/// </summary>
		[DllImport("USBD480_lib.dll", EntryPoint = "USBD480_SetBrightness")]
		public static extern int USBD480_SetBrightness(ref DisplayInfo di, uint brightness);
	}
}
