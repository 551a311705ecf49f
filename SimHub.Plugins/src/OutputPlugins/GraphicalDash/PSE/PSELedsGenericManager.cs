/*
 * Manages one LED driver that a subclass supplies. Display fetches the driver lazily, sends
 * colours while it is connected, and drops it after a disconnect so that a later call fetches a
 * new one. A lastdispcount of -1 means "try to get a driver"; USB device changes set that value,
 * and Dispose unhooks the handler.
 */
using System;
using System.Drawing;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using LanleLio;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
	public abstract class PSELedsGenericManager<T> where T : class, ILedDriver
	{
		private DateTime lasttry;

		private int lastdispcount = -1;

		public PSELedsGenericManager()
		{
			USBChangeDetectorService.DevicesChanged += USBChangeDetectorService_DevicesChanged;
		}

		private void USBChangeDetectorService_DevicesChanged(object sender, EventArgs e)
		{
			lastdispcount = -1;
		}

		public void Dispose()
		{
			USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DevicesChanged;
		}

		public abstract T GetDriver();

		public T Device { get; private set; }

		public void Sync()
		{
		}

		public void Display(Func<Color[]> ledResultFunc)
		{
			// After one attempt, even one that returns null, no new driver is fetched until a
			// device change or a disconnect resets lastdispcount to -1.
			if (Device == null && lastdispcount == -1)
			{
				Device = GetDriver();
				lasttry = DateTime.Now;
				lastdispcount = 1;
			}

			if (Device != null && Device.IsConnected)
			{
				// The colour function is evaluated only when a connected driver will take its
				// result.
				Device.SendLeds(ledResultFunc(), 31);
				return;
			}

			if (Device != null && !Device.IsConnected)
			{
				try
				{
					lastdispcount = -1;
					Device.Dispose();
					Device = null;
				}
				catch
				{
				}
			}
		}

		public void Close()
		{
			try
			{
				// Nothing is cleared or released when the driver is absent or already
				// disconnected.
				if (Device != null && Device.IsConnected)
				{
					lastdispcount = -1;
					Device?.Clear();
					Device?.Dispose();
					Device = null;
				}
			}
			catch
			{
			}
		}
	}
}
