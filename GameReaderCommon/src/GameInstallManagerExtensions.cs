/*
 * Decides how a game gets configured. Without administrator rights, the install manager's UDP port
 * and install path are serialized to JSON and escaped as one command-line argument. They are then
 * passed, with the reader type's assembly-qualified name, to an elevated helper executable, and
 * only its exit code comes back. With rights, the manager configures the game in-process. Two
 * attributes build install managers from a type or a pak path, and a base class holds the port and
 * path that get serialized.
 */
using Newtonsoft.Json;
using static SimHub.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GameReaderCommon
{
    public static class GameInstallManagerExtensions
    {
        /// <summary>
        /// Returns true only on NT-family Windows of major version 6 or later when the current
        /// token is in the built-in Administrators role.
        /// </summary>
        public static bool IsElevated()
        {
            bool result = false;
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // Before Windows 6 (Vista) there is no UAC split token, so this reports not elevated.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major < 6)
            {
                result = false;
            }
            else if ( identity == null)
            {
                result = false;
            }
            else if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                result = false;
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Any exception from GetInstallStatus is logged, and the result falls back to
        /// GameNotConfigured.
        /// </summary>
        public static GameInstallStatus GameInstallStatusSafe(this IGameInstallManager source)
        {
            GameInstallStatus installStatus = GameInstallStatus.GameNotConfigured;

            try
            {
                installStatus = source.GetInstallStatus();
            }
            catch (Exception ex)
            {
                Current.Error(ex);
            }
            return installStatus;
        }

        /// <summary>
        /// When not elevated, the elevated helper exe is started and waited on in blocking mode.
        /// Only exit code 0 counts as success.
        /// </summary>
        public static async Task<bool> ConfigureGameWithRights(this IGameInstallManager source, Type readerType)
        {
            if (!IsElevated())
            {
                // Blocks the calling thread until the helper exits, even though the method is
                // async. Example payload: {"UDPPort":9996,"InstallPath":null} goes on the command
                // line as {\"UDPPort\":9996,\"InstallPath\":null}, unquoted because it has no
                // whitespace.
                var process = Process.Start(new ProcessStartInfo
                {
                    FileName = new FileInfo("SimHub.PackageManager.Standalone.Elevated.exe").FullName,
                    WorkingDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                    Arguments = $"installgame \"{readerType.AssemblyQualifiedName}\" " + EncodeParameterArgument(JsonConvert.SerializeObject(source.GetArguments()))
                });
                process.WaitForExit();
                return process.ExitCode == 0;
            }
            // Already elevated, so the manager's own ConfigureGame result is returned directly.
            return await source.ConfigureGame();
        }

        /// <summary>
        /// Escapes a string as one command-line argument under Windows argv rules. Backslashes
        /// before a quote are doubled and the quote is escaped.
        /// </summary>
        public static string EncodeParameterArgument(string original)
        {
            if (string.IsNullOrEmpty(original))
                return original;
            // Each quote, with any backslashes before it, becomes those backslashes doubled plus
            // an escaped quote. Example: x\" becomes x\\\" and a "b" becomes a \"b\".
            string value = Regex.Replace(original, @"(\\*)" + "\"", @"$1\$0");
            // Only arguments that contain whitespace get wrapped in quotes. Trailing backslashes
            // are doubled so they do not escape the closing quote.
            value = Regex.Replace(value, @"^(.*\s.*?)(\\*)$", "\"$1$2$2\"");
            // Example: C:\My Dir\ becomes "C:\My Dir\\", while abc has no whitespace and is
            // returned unchanged.
            return value;
        }

    }

    /// <summary>
    /// Shape of the snapshot GameInstallManagerBase.GetArguments builds. With Newtonsoft defaults
    /// it serializes with the keys UDPPort and InstallPath, in that order.
    /// </summary>
    public class GameInstallManagerArguments
    {
        public int UDPPort { get; set; }
        public string InstallPath { get; set; }
    }

    public class GameInstallManagerAttribute : Attribute, IGameInstallManagerAttribute
    {
        public GameInstallManagerAttribute(Type installManagerType)
        {
            InstallManagerType = installManagerType;
        }

        public Type InstallManagerType { get; }

        /// <summary>
        /// Needs a public parameterless constructor on InstallManagerType, and a type that does not
        /// implement IGameInstallManager fails at the cast. A new instance is made on each call.
        /// </summary>
        public IGameInstallManager CreateInstance()
        {
            return (IGameInstallManager)Activator.CreateInstance(this.InstallManagerType);
        }
    }

    public class GamePakInstallManagerAttribute : Attribute, IGameInstallManagerAttribute
    {
        public GamePakInstallManagerAttribute(string pakPath, string warningMessage = null, string packageName = null)
        {
            PakPath = pakPath;
            WarningMessage = warningMessage;
            PackageName = packageName;
        }
        public GamePakInstallManagerAttribute(string pakPath, Type pakManagerType, string warningMessage = null, string packageName = null)
        {
            PakPath = pakPath;
            PakManagerType = pakManagerType;
            WarningMessage = warningMessage;
            PackageName = packageName;
        }

        public string PakPath { get; }
        public string WarningMessage { get; }
        public string PackageName { get; }
        public Type PakManagerType { get; }

        public IGameInstallManager CreateInstance()
        {
            // When no manager type is given, a GamePakInstallManager is created and
            // WarningMessage and PackageName are applied.
            if (PakManagerType == null || typeof(GamePakInstallManager).IsAssignableFrom(PakManagerType))
            {
                // A subclass type is built through a constructor taking only the pak path, so it
                // must declare one or Activator throws MissingMethodException.
                var instance = PakManagerType == null ? new GamePakInstallManager(PakPath) : (GamePakInstallManager)Activator.CreateInstance(PakManagerType, PakPath);
                instance.WarningMessage = WarningMessage;
                instance.PackageName = PackageName;
                return instance;
            }
            else
            {
                // Types outside the GamePakInstallManager hierarchy receive only PakPath, and
                // WarningMessage and PackageName are not given to them.
                return (IGameInstallManager)Activator.CreateInstance(PakManagerType, PakPath);
            }
        }
    }

    public abstract class GameInstallManagerBase
    {
        public string WarningMessage { get; set; }

        public virtual string GetWarningMessage()
        {
            return WarningMessage;
        }

        public int UDPPort { get; private set; }
        public string SteamInstallPath { get; private set; }

        public void SetUDPPort(int port)
        {
            UDPPort = port;
        }
        /// <summary>
        /// Builds a new object on each call, so a later SetUDPPort or SetSteamInstallPath does not
        /// change a snapshot already returned.
        /// </summary>
        public GameInstallManagerArguments GetArguments()
        {
            return new GameInstallManagerArguments
            {
                InstallPath = SteamInstallPath,
                UDPPort = UDPPort
            };
        }

        public void SetSteamInstallPath(string installPath)
        {
            SteamInstallPath = installPath;
        }
        /// <summary>
        /// The default is a new empty list each time, so a caller can modify it without affecting
        /// other calls.
        /// </summary>
        public virtual System.Collections.Generic.List<string> GetRequiredPackages()
        {
            return new System.Collections.Generic.List<string>();
        }
    }
}
