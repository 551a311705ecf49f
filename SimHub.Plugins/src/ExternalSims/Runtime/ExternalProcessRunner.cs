using System;
using System.Diagnostics;
using System.IO;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    /// <summary>
    /// Runs the manifest's telemetry extractor for as long as the game manager lives; Dispose ends
    /// it if it is still running.
    /// </summary>
    public class ExternalProcessRunner : IDisposable
    {
        private Process process;

        public ExternalProcessRunner(string command)
        {
            Command = command;
        }

        public string Command { get; }

        /// <summary>
        /// Starts the extractor in its own folder, unless it is already running.
        /// </summary>
        public void Start()
        {
            if (process != null && !process.HasExited) return;
            process = Process.Start(new ProcessStartInfo(Command)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(Command)),
            });
        }

        public void Dispose()
        {
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch (Exception err)
            {
                Logging.Current.Error(err);
            }
            process?.Dispose();
            process = null;
        }
    }
}
