/*
 * Holds the settings for a bitmap LCD display that needs a driver, can attach to a specific device
 * id, redraws whole frames rather than partial ones, takes no touch input and renders at up to 30
 * frames per second. It creates a RemoteAlnoNorLCDManager that runs in an external process, and it
 * exposes product and vendor ids that raise change notifications.
 */
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
	public class AlnoNorLCDSettings : BitmapDisplaySettings<AlnoNorLCDSettings>
	{
		/// <summary>
		/// JsonIgnore keeps these fixed capability values out of saved settings, so they always
		/// come from code and never from a settings file.
		/// </summary>
		[JsonIgnore]
		public override bool RequireDriver => true;

		[JsonIgnore]
		public override bool CanAttachToASpecificId => true;

		[JsonIgnore]
		public override bool CanDoPartialDraws => false;

		[JsonIgnore]
		public override bool SupportsTouch => false;


		[JsonIgnore]
		public override int MaximumSupportedFramerate { get; } = 30;

		private int productId = 0x1005;
		private int vendorId = 0xC873;

		public AlnoNorLCDSettings(string fn = null) : base(fn)
		{
			RenderPixelRatio = 1.06;
		}

		public override BitmapDisplayBase CreateManagerInstance()
		{
			return new BitmapDisplay.DALRATRA.RemoteAlnoNorLCDManager(this){UseExternalProcess = true};
		}

		public int ProductId
		{
			get => productId;
			// The setter is internal and returns early on an equal value, so NotifyPropertyChanged
			// fires only on a real change.
			internal set
			{
				if (productId == value)
				{
					return;
				}
				productId = value;
				NotifyPropertyChanged(nameof(ProductId));
			}
		}

		public int VendorId
		{
			get => vendorId;
			internal set
			{
				if (vendorId == value)
				{
					return;
				}
				vendorId = value;
				NotifyPropertyChanged(nameof(VendorId));
			}
		}
	}
}
