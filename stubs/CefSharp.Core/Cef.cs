// Stand-in for CefSharp.Core (outside library, not served): the engine start-up (Cef), the settings it
// takes and the per-browser settings. No Chromium engine is behind it: Initialize only marks the engine as
// started.
using System.Collections.Generic;

namespace CefSharp
{
    public static class Cef
    {
        public static bool? IsInitialized { get; private set; }

        public static bool Initialize(CefSettingsBase settings, bool performDependencyCheck)
        {
            if (IsInitialized == true)
            {
                return false;
            }
            IsInitialized = true;
            return true;
        }
    }

    public abstract class CefSettingsBase
    {
        public string CachePath { get; set; }

        public string LogFile { get; set; }

        public string UserAgent { get; set; }

        public LogSeverity LogSeverity { get; set; } = LogSeverity.Info;

        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();

        /// <summary>The switches for a windowless browser drawing at its best rate: no GPU, no GPU compositing.</summary>
        public void SetOffScreenRenderingBestPerformanceArgs()
        {
            CefCommandLineArgs["disable-gpu"] = "1";
            CefCommandLineArgs["disable-gpu-compositing"] = "1";
            CefCommandLineArgs["enable-begin-frame-scheduling"] = "1";
            CefCommandLineArgs["disable-gpu-vsync"] = "1";
        }
    }

    public class BrowserSettings
    {
        public BrowserSettings(bool cefNamesAsIndependentWords = false)
        {
        }

        public int WindowlessFrameRate { get; set; } = 30;

        public CefState WebGl { get; set; }
    }
}
