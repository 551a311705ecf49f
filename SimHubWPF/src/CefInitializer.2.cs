/*
 * Initializes the process-wide CEF browser engine at most once through this class. It puts the
 * cache and log files under the local application data folder, sets a fixed user agent, and
 * applies off-screen rendering arguments. Init uses a double-checked lock so concurrent callers
 * run the setup only once.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using CefSharp;
using CefSharp.OffScreen;
using static SimHub.Logging;
using SimHubWPF.Properties;
namespace SimHubWPF
{
	internal static class CefInitializer
	{
		private static bool initialized;

		public static void Init()
		{
			if (!initialized)
			{
				lock (typeof(CefInitializer))
				{
					if (!initialized)
					{
						// CEF started elsewhere is only logged; setup still continues to
						// Cef.Initialize below.
						if (Cef.IsInitialized.GetValueOrDefault())
						{
							Current.Error("CEF (Webbrowser) is already initialized, this is probably due to third party plugins (IE : SampleDev SimBridge), please disable any third party plugins and restart SimHub");
						}
						CefSettings cefSettings = new CefSettings();
						cefSettings.CachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SimHub\\CefSharp\\Cache_V3");
						cefSettings.LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SimHub\\CefSharp\\CefSharp.log");
						cefSettings.UserAgent = "SimHubBrowser";
						CefSettings cefSettings2 = cefSettings;
						// Verbose CEF logging follows the global advanced-logging setting.
						if (SettingsEx.GlobalSettings.AdvancedLogging)
						{
							cefSettings2.LogSeverity = LogSeverity.Verbose;
						}
						cefSettings2.SetOffScreenRenderingBestPerformanceArgs();
						cefSettings2.CefCommandLineArgs.Add("process-per-tab", "0");
						cefSettings2.CefCommandLineArgs.Add("autoplay-policy", "no-user-gesture-required");
						Cef.Initialize(cefSettings2, performDependencyCheck: true);
						// Set only after Cef.Initialize returns, so if it throws, the flag stays
						// false and a later Init retries.
						initialized = true;
					}
				}
			}
		}
	}
}
