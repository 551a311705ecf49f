/*
 * Finds the DLLs in the working directory that may hold plugins and loads them as assemblies for
 * plugin auto discovery. GetDlls lists every .dll path under ".", lowercases it, and removes
 * native libraries and framework or library packages using substring tests, file-name prefix tests
 * and the ExcludedDlls set. GetAssembly then turns one such path into an Assembly. It reuses an
 * assembly already loaded in the current AppDomain that has a matching name, and otherwise loads
 * the file. It returns null instead of throwing when the file is not a managed assembly or cannot
 * be loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TaltaZa;

namespace SimHub.Plugins
{
    internal static class AssemblyHelper
    {
        /// <summary>
        /// Returns a loaded Assembly for the given path, or null. A file that is not an assembly is
        /// logged at debug level, and any other failure is logged as a warning, so callers only
        /// need to skip nulls.
        /// </summary>
        internal static Assembly GetAssembly(string file)
        {
            try
            {
                AssemblyName fileAssemblyName;
                // The inner try keeps the expected case of a native or non-.NET DLL apart from
                // real load errors. GetAssemblyName reads only the file's metadata to get its
                // identity, without loading it into the domain.
                try
                {
                    fileAssemblyName = AssemblyName.GetAssemblyName(file);
                }
                catch (Exception exception)
                {
                    Logging.Current.Debug("The DLL " + Path.GetFileName(file) + " is not a valid assembly", exception);
                    return null;
                }

                // Scans the assemblies already in the current AppDomain for one whose name matches
                // the file's definition. Returning that instance avoids loading a second copy from
                // another path, whose types would be distinct from the host's types of the same
                // name.
                var existingAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => AssemblyName.ReferenceMatchesDefinition(a.GetName(), fileAssemblyName));
                if (existingAssembly != null)
                {
                    return existingAssembly;
                }

                // Reached only when no loaded assembly matched. LoadFrom loads by path, so the
                // file's own directory can also serve to resolve its dependencies.
                return Assembly.LoadFrom(file);
            }
            catch (Exception exception)
            {
                Logging.Current.Warn("An error occurred while loading DLL " + Path.GetFileName(file) + " for plugin auto discovery", exception);
                return null;
            }
        }

        private static ConcurrentDictionary<string, Assembly> Assemblies { get; set; } = new ConcurrentDictionary<string, Assembly>();

        /// <summary>
        /// Bare file names, without a directory, that GetDlls must never return. The comparer
        /// ignores case. Some names are listed twice; a HashSet collection initializer calls Add,
        /// which simply returns false for a duplicate rather than throwing.
        /// </summary>
        internal static HashSet <string> ExcludedDlls = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AvalonDock.dll",
            "Microsoft.Web.WebView2.Wpf.dll",
            "NAudio.Wasapi.dll",
            "Microsoft.AspNetCore.Mvc.ViewFeatures.dll",
            "Microsoft.AspNetCore.Mvc.Abstractions.dll",
            "Microsoft.AspNetCore.Mvc.Core.dll",
            "Microsoft.AspNetCore.Rewrite.dll",
            "System.Windows.Interactivity.dll",
            "Xceed.Wpf.Toolkit.dll",
            "MahApps.Metro.dll",
            "NAudio.Core.dll",
            "acsharedmemory.dll",
            "actoolsutilities.dll",
            "lorvotro.dll",
            "ets2reader.dll",
            "gamereadercommon.dll",
            "grallyreader.dll",
            "gsireader.dll",
            "gtreader.dll",
            "icarsreader.dll",
            "lfsreader.dll",
            "nextioncommon.dll",
            "nolimits2reader.dll",
            "omsireader.dll",
            "pcarssharedmemory.dll",
            "pibosoreader.dll",
            "rfactorreader.dll",
            "rrereader.dll",
            "renbelia.dll",
            "simhub.witmotion.dll",
            "trackmaniareader.dll",
            "warthunder.dll",
            "xplanereader.dll",
            "K4os.Hash.xxHash.dll",
            "HelixToolkit.Wpf.dll",
            "GongSolutions.WPF.DragDrop.dll",
            "Acornima.dll",
            "INIFileParser.dll",
            "AnimatedImage.dll",
            "AnimatedImage.Wpf.dll",
            "Antlr3.Runtime.dll",
            "ArduinoUploader.dll",
            "ArqSerialLib.dll",
            "LanleLio.dll",
            "CircularGauge.dll",
            "ColorBox.dll",
            "CommonServiceLocator.dll",
            "DriverNET4.dll",
            "EPPlus.dll",
            "FastMember.dll",
            "GongSolutions.WPF.DragDrop.dll",
            "Hardcodet.NotifyIcon.Wpf.dll",
            "HidSharp.dll",
            "ICSharpCode.AvalonEdit.dll",
            "INIFileParser.dll",
            "InputManagerCS.dll",
            "InSimDotNet.dll",
            "IntelHexFormatReader.dll",
            "iRacingSDK.dll",
            "Jint.dll",
            "K4os.Compression.LZ4.dll",
            "KdTreeLib.dll",
            "LiteDB.dll",
            "log4net.dll",
            "Markdig.dll",
            "MathNet.Numerics.dll",
            "Melanchall.DryWetMidi.dll",
            "MSIAfterburner.NET.dll",
            "NCalc.dll",
            "Newtonsoft.Json.Bson.dll",
            "Newtonsoft.Json.dll",
            "Owin.dll",
            "OxyPlot.dll",
            "OxyPlot.Wpf.dll",
            "PanAndZoom.dll",
            "ProSwitchPanelSDK.dll",
            "Q42.HueApi.ColorConverters.dll",
            "Q42.HueApi.dll",
            "Q42.HueApi.Streaming.dll",
            "QRCoder.dll",
            "RawInputProcessor.dll",
            "RJCP.SerialPortStream.dll",
            "SerialDash.dll",
            "SerialDashWPF.dll",
            "SharpCompress.dll",
            "SimHub.BitmapDisplay.AX206.dll",
            "SimHub.BitmapDisplay.Core.dll",
            "SimHub.BitmapDisplay.MMF.dll",
            "SimHub.BitmapDisplay.SerialTSS.dll",
            "SimHub.BitmapDisplay.AlnoNor.dll",
            "SimHub.BitmapDisplay.Turn.dll",
            "SimHub.BitmapDisplay.USBD480.dll",
            "SimHub.BitmapDisplay.Dalratra.dll",
            "SimHub.Bluetooth.dll",
            "SimHub.JalnerioManaged.dll",
            "SimHub.Logging.dll",
            "SimHub.PackageManager.dll",
            "SimHub.ScreenCapture.dll",
            "SimHub.SHSerialPort.dll",
            "SteamHelper.dll",
            "ToastNotifications.dll",
            "ToastNotifications.Messages.dll",
            "WindowsInput.dll",
            "WindowsMediaController.dll",
            "TaltaZa.dll",
            "WelraLix.dll",
            "Wpf.Controls.PanAndZoom.dll",
            "Wpf.MatrixExtensions.dll",
            "YamlDotNet.dll",
            "ZstdSharp.dll",
            "authentication_cvi_dll_32.dll",
            "pt_motor_dll.dll",
        };

        /// <summary>
        /// Returns lowercased DLL paths that pass every filter. Only the directory listing runs at
        /// once, because of ToList; the Where chain is deferred and runs each time the result is
        /// enumerated.
        /// </summary>
        internal static IEnumerable<string> GetDlls()
        {
            // Lowercasing every path up front lets each Contains and StartsWith check below use
            // lowercase literals with the default ordinal, case-sensitive comparison.
            var allDlls = FileOP.GetFilesWithExtension(".", ".dll").Select(i => i.ToLowerInvariant()).ToList();
            // A lowercased copy of the exclusion names, used by the final filter against the
            // lowercased file name of each path.
            var excludedDllNames = new HashSet<string>(ExcludedDlls.Select(i => i.ToLowerInvariant()));
            // Contains tests match anywhere in the full path string and not only the file name,
            // and they can match more than one name. For example, "-2.dll" drops both "foo-2.dll"
            // and "bar-12.dll". The StartsWith tests apply Path.GetFileName first, so they check
            // only the start of the file name: "./naudio.core.dll" gives "naudio.core.dll", which
            // starts with "naudio." and is dropped.
            var simhubdlls = allDlls
                .Where(i => i.EndsWith(".dll"))
                .Where(i => !i.Contains("usbd480_lib"))
                .Where(i => !i.Contains("direct_force_sdk.dll"))
                .Where(i => !i.Contains("cefsharp.core.runtime.dll"))
                .Where(i => !i.Contains("ftd3xx.dll"))
                .Where(i => !i.Contains("har.dll"))
                .Where(i => !i.Contains("interhaptics.razerprovider.dll"))
                .Where(i => !i.Contains("interhaptics.implementation.dll"))
                .Where(i => !i.Contains("tdu5.dll"))
                .Where(i => !i.Contains("hidapi32.dll"))
                .Where(i => !i.Contains("hidapi64.dll"))
                .Where(i => !i.Contains("vjoy"))
                .Where(i => !i.Contains("sharpzip"))
                .Where(i => !i.Contains("scilexer"))
                .Where(i => !i.ToLower().Contains("tmbscom"))
                .Where(i => !i.Contains("microsoft."))
                .Where(i => !i.Contains("system."))
                .Where(i => !i.Contains("xceed."))
                .Where(i => !i.Contains("-53.dll"))
                .Where(i => !i.Contains("-51.dll"))
                .Where(i => !i.Contains("-52.dll"))
                .Where(i => !i.Contains("-0.dll"))
                .Where(i => !i.Contains("-2.dll"))
                .Where(i => !i.Contains("fmod."))
                .Where(i => !i.Contains("fmodl."))
                .Where(i => !i.Contains("fmodstudio."))
                .Where(i => !i.Contains("fmodstudiol."))
                .Where(i => !i.Contains("vjoyinterface.dll"))
                .Where(i => !i.Contains("msvcp120.dll"))
                .Where(i => !i.Contains("msvcr120.dll"))
                .Where(i => !i.Contains("msvcrt.dll"))
                .Where(i => !i.Contains("vccorlib120.dll"))
                .Where(i => !i.Contains("libusb"))
                .Where(i => !i.Contains("simhub.bitmapdisplay.maths"))
                .Where(i => !i.Contains("mahapps.metro.iconpacks"))

                .Where(i => !i.Contains("microsoft.aspnetcore"))
                .Where(i => !i.Contains("microsoft.extensions."))
                .Where(i => !i.Contains("microsoft.owin."))
                .Where(i => !i.Contains("chrome_elf.dll"))
                .Where(i => !i.Contains("d3dcompiler_47.dll"))
                .Where(i => !i.Contains("libcef.dll"))
                .Where(i => !i.Contains("libegl.dll"))
                .Where(i => !i.Contains("libglesv2.dll"))
                .Where(i => !i.Contains("vk_swiftshader.dll"))
                .Where(i => !i.Contains("vulkan-1.dll"))
                .Where(i => !i.Contains("grpc_csharp_ext"))
                .Where(i => !i.Contains("csharp_ext"))
                .Where(i => !i.Contains("scap_wrapper"))
                .Where(i => !i.Contains("bouncycastle.crypto.dll"))
                .Where(i => !Path.GetFileName(i).StartsWith("cefsharp."))
                .Where(i => !Path.GetFileName(i).StartsWith("mahapps.metro."))
                .Where(i => !Path.GetFileName(i).StartsWith("naudio."))
                .Where(i => !Path.GetFileName(i).StartsWith("vanara."))
                .Where(i => !Path.GetFileName(i).StartsWith("wpftoolkit.dll"))
                .Where(i => !Path.GetFileName(i).StartsWith("sharpdx."))
                .Where(i => !Path.GetFileName(i).StartsWith("avalondock."))
                .Where(i => !i.ToLower().Contains("webview2"))
                .Where(i => !excludedDllNames.Contains(Path.GetFileName(i)));
            // The query is returned unevaluated. Its filters run when the caller enumerates it,
            // typically before passing each path to GetAssembly.
            return simhubdlls;
        }
    }
}
