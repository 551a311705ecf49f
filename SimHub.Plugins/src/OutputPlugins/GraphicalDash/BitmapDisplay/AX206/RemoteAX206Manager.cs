/*
 * Feeds an AX206 display through the remote display manager base, which is given 800, 480, the
 * name "AX206" and the settings. Each frame is a 4-byte-per-pixel buffer that SendBitmap copies
 * with SetMMFContent and then shows with Draw.
 */
using SimHub.BitmapDisplay.AX206.AX206Interface;
using SimHub.Plugins.OutputPlugins.GraphicalDash.AX206;
using System;
using System.Drawing;
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.AX206
{
	public class RemoteAX206Manager : RemoteDisplayManagerBase<SimHub.BitmapDisplay.AX206.AX206Service, AX206Settings, ScreenData>
	{
		public RemoteAX206Manager(AX206Settings settings)
			: base(800, 480, "AX206", settings, 300, 25)
		{
		}

		public override int GetBufferSize(ScreenData displayinfo)
		{
			// Four bytes per pixel: an 800 x 480 screen needs 1,536,000 bytes.
			return displayinfo.Size.Width * displayinfo.Size.Height * 4;
		}

		protected override Size GetCurrentSize(ScreenData CurrentModel)
		{
			return new Size(CurrentModel.Size.Width, CurrentModel.Size.Height);
		}

		public override bool ForceRender(ScreenData CurrentModel)
		{
			return CurrentModel.AllowJpeg;
		}

		protected override unsafe void SendBitmap(byte[] bmp, int width, int height, bool flipDisplay)
		{
			// Pinning keeps the pointer valid while SetMMFContent reads width * height * 4 bytes,
			// and Draw runs after the content is set.
			fixed (byte* value = bmp)
			{
				SetMMFContent((IntPtr)value, width * height * 4);
			}
			Draw();
		}
	}
}
