using System;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Drawing;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Input;
using System.Runtime.CompilerServices;
// using Xceed.Wpf.Toolkit.Primitives;
using log4net.Plugin;
// using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.LedModules.Panel;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Drawing.Imaging;
using GameReaderCommon;
using System.Drawing.Drawing2D;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
	#region Led Module Settings

	/// <summary>
	/// Led module settings for a generic Dalratra device, driven by a bitmap display leds manager;
	/// both constructors only forward to the base settings class.
	/// </summary>
	class GenericDalratraLedModuleSettings : LedModuleSettings<BitmapDisplayLedsManager>
	{
        /// <summary>
        /// The optional driver and raw led count are passed through unchanged, so a null driver or
        /// missing raw count keeps whatever default the base class applies.
        /// </summary>
        public GenericDalratraLedModuleSettings(String deviceName, int ledCount, int buttonsCount, int encodersCount, Color[] defaultButtonsColor, Color[] defaultEncodersColor, BitmapDisplayLedsManager ledDriver = null, int? rawLedcount = null)
            : base(deviceName, ledCount, buttonsCount, encodersCount, defaultButtonsColor, defaultEncodersColor, ledDriver, rawLedcount)
        {
		}

		public GenericDalratraLedModuleSettings(LedModuleOptions options) : base(options)
		{
		}
	}
	#endregion
}
