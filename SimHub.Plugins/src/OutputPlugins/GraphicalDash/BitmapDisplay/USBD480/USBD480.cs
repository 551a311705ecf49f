/*
 * Manages the USBD480 display through the remote display manager base, with a 480 x 272 default
 * and touch polling. Frames are 4 bytes per pixel and are written into shared content, passing
 * through Rotate180ARGB when flipDisplay is set. USBD480Settings creates that manager with
 * UseExternalProcess set and takes an LED file name; its subclasses turn off LED support, touch
 * support or both.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.USBD480;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.USBD480
{
	#region RemoteUSBD480Manager

	public class RemoteUSBD480Manager : RemoteDisplayManagerBase<USBD480Service, USBD480Settings, Wrapper.DisplayInfo>
	{
		#region Methods

		public RemoteUSBD480Manager(USBD480Settings settings) : base(480, 272, "USBD480", settings, 300, 60)
		{
		}

		#endregion

		#region Properties

		protected override bool PollTouch => true;

		#endregion

		#region Overrides

		public override int GetBufferSize(Wrapper.DisplayInfo displayinfo)
		{
			// For 480 x 272 this is 522,240 bytes. The product is cast to int before it is
			// multiplied by 4.
			return (int)(displayinfo.Width * displayinfo.Height) * 4;
		}

		protected override Size GetCurrentSize(Wrapper.DisplayInfo displayinfo)
		{
			var loCurrentSize = new Size((int)displayinfo.Width, (int)displayinfo.Height);

			return loCurrentSize;
		}

		// Define the DLL entry point for the method you want to use
		[DllImport(@"SimHub.BitmapDisplay.Maths.dll", EntryPoint = "Rotate180ARGB", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Rotate180ARGB(IntPtr sourcePointer, int sourceWidth, int sourceHeight, IntPtr target);

		protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
		{
			fixed (byte* v = bmp)
			{
				// Unflipped frames are copied with SetMMFContent, while flipped ones are written
				// by Rotate180ARGB straight to GetMMFPointer. Draw follows in either case, inside
				// the pinned block.
				if (flipDisplay == false)
				{
					SetMMFContent(new IntPtr((void*)v), width * height * 4);
					Draw();
				}
				else
				{
					Rotate180ARGB(new IntPtr((void*)v), width, height, GetMMFPointer());
					Draw();
				}
			}
		}

		#endregion
	}

	#endregion

	#region USBD480Settings

	public class USBD480Settings : BitmapDisplaySettings<USBD480Settings>
	{
		#region Properties

		/// <summary>
		/// These flags are computed and, because of JsonIgnore, not serialized. Unlike the NX
		/// settings, LEDs are reported as supported here.
		/// </summary>
		[JsonIgnore]
		public override bool IsLedsSupported => true;

		[JsonIgnore]
		public override bool CanAttachToASpecificId => true;

		[JsonIgnore]
		public override bool RequireDriver => true;

		#endregion

		#region Overrides

		public override BitmapDisplayBase CreateManagerInstance()
		{
			return new RemoteUSBD480Manager(this)
			{
				UseExternalProcess = true
			};
		}

		#endregion

		public USBD480Settings(string ledFileName) : base(ledFileName)
		{
		}
	}

	public class USBD480SettingsNoLeds : USBD480Settings
	{
		#region Properties

		public override bool IsLedsSupported => false;

		#endregion

		/// <summary>
		/// No LED file name is passed, and IsLedsSupported is false.
		/// </summary>
		public USBD480SettingsNoLeds() : base(null)
		{
		}
	}

	/// <summary>
	/// Keeps the null LED file name from its base and also turns off touch.
	/// </summary>
	public class USBD480SettingsNoLedsNoTouch : USBD480SettingsNoLeds
	{
		#region Properties

		public override bool SupportsTouch => false;

		#endregion
	}

	/// <summary>
	/// Keeps LED support and the LED file name but turns off touch.
	/// </summary>
	public class USBD480SettingsNoTouch : USBD480Settings
	{
		#region Properties

		public override bool SupportsTouch => false;

		#endregion

		public USBD480SettingsNoTouch(string ledFileName) : base(ledFileName)
		{
		}
	}
	#endregion
}
