/*
 * Sets up the process-wide CEF browser engine exactly once, for any caller that needs an offscreen
 * browser. The first call builds settings that put the cache and log under the user's local
 * application data SimHub folder, turns on verbose CEF logging when advanced logging is enabled,
 * adds offscreen-rendering and command-line switches, and then initializes CEF. Later calls return
 * at once.
 */
using CefSharp;
using CefSharp.OffScreen;
using static SimHub.Logging;
using SimHubWPF.Properties;
using System;
using System.IO;

namespace SimHubWPF
{
    static class CefInitializer
    {
        /// <summary>
        /// Set only after Cef.Initialize returns, so if initialization throws, the next call tries
        /// again.
        /// </summary>
        private static bool initialized;
        public static void Init()
        {
            // The unlocked check skips the lock once setup is done. The second check inside the
            // lock stops two threads that both passed the first check from initializing twice.
            if (!initialized)
                lock (typeof(CefInitializer))
                {
                    if (!initialized)
                    {
                        // CEF may already have been started by other code in the process. That
                        // case is only logged, and initialization still goes ahead.
                        if (Cef.IsInitialized== true)
                        {
                            Current.Error("CEF (Webbrowser) is already initialized, this is probably due to third party plugins (IE : SampleBridge), please disable any third party plugins and restart SimHub");
                        }
                        CefSettings cefSettings = new CefSettings()
                        {
                            CachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"SimHub\CefSharp\Cache_V3"),
                            LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"SimHub\CefSharp\CefSharp.log"),
                            UserAgent = "SimHubBrowser"
                        };

                        if (SettingsEx.GlobalSettings.AdvancedLogging)
                        {
                            cefSettings.LogSeverity = LogSeverity.Verbose;
                        }

                        // The switches below are added after the performance preset, so they sit
                        // alongside whatever arguments that preset puts in.
                        cefSettings.SetOffScreenRenderingBestPerformanceArgs();
                        cefSettings.CefCommandLineArgs.Add("process-per-tab", "0");
                        cefSettings.CefCommandLineArgs.Add("autoplay-policy", "no-user-gesture-required");
                        cefSettings.CefCommandLineArgs.Add("disable-pinch", "1");

                        Cef.Initialize(cefSettings, true);
                        initialized = true;
                    }
                }
        }
    }
}
