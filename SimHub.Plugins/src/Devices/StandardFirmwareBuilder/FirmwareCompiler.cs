/*
 * Compiles a sketch with arduino-builder.exe from a given Arduino IDE folder, against a custom
 * board entry that carries a user-chosen USB name, VID and PID. WriteBoardsFile must run before
 * Build: it rebuilds the IDE's boards.txt from boards.original.txt plus the entry from
 * GetBoardFile, and Build selects that entry as arduino:avr:dynamiccustom32u. Builder output
 * reaches the log file through the shared buildLog field.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    public class FirmwareCompiler
    {
        public string ArduinoIdePath;

        public Action<string> Log { get; set; }

        public FirmwareCompiler(string arduinoIdePath)
        {
            var di = new DirectoryInfo(arduinoIdePath);
            // Stored as a full path, so the combined paths and builder arguments built later don't
            // depend on the working directory.
            ArduinoIdePath = di.FullName;
        }

        private string OriginalBoardsPath()
        {
            return Path.Combine(ArduinoIdePath, "hardware\\arduino\\avr\\boards.original.txt");
        }

        private string CurrentBoardsPath()
        {
            return Path.Combine(ArduinoIdePath, "hardware\\arduino\\avr\\boards.txt");
        }

        private string CustomBoardName()
        {
            return "dynamiccustom32u";
        }

        public void WriteBoardsFile(StandardFirmwareSettings settings)
        {
            WriteBoardsFile(settings.USBName, settings.GetVid(), settings.GetPid());
        }

        public string GetBoardFile(StandardFirmwareSettings settings)
        {
            return GetBoardFile(settings.USBName, settings.GetVid(), settings.GetPid());
        }

        public void WriteBoardsFile(string customName, int customVid, int customPid)
        {
            // Starting from the original file each time stops repeated builds from piling up
            // custom entries in boards.txt.
            var src = File.ReadAllText(OriginalBoardsPath());
            // Double quotes in the name become spaces only in this copy; the registry update below
            // gets the name unchanged.
            src += "\r\n" + GetBoardFile(customName.Replace("\"", " "), customVid, customPid);

            File.WriteAllText(CurrentBoardsPath(), src);

            LeonardoUtilities.UpdateRegistryName(customName, customVid, customPid);
        }

        

        public string GetBoardFile(string customName, int customVid, int customPid)
        {
            // Template keys prefixed custom32u. are renamed to dynamiccustom32u., the board name
            // that Build uses. VID and PID become uppercase hex padded to four digits: a VID of 27
            // gives 1B, then 001B, then 0x001B.
            return FirwmareRessources.DeviceTemplate
                .Replace("custom32u.", CustomBoardName()+".")
                .Replace("{name}", customName)
                .Replace("{vid}", "0x"+customVid.ToString("X").PadLeft(4,'0'))
                .Replace("{pid}", "0x"+customPid.ToString("X").PadLeft(4,'0'))
                .Replace("{name}", customName);
        }

        public async Task<byte[]> Build(string filename, string logPath)
        {
            // A new GUID-named folder under the system temp directory keeps intermediate files
            // apart. The hex file is written there, named after the sketch file plus .hex, for
            // example ProMicroSimhubStandardDriver.ino.hex.
            var buildPath = Path.Combine(Path.GetTempPath(), "SimHub-"+Guid.NewGuid().ToString());
            var hexfile = Path.Combine(buildPath, new FileInfo(filename).Name + ".hex");

            Directory.CreateDirectory(buildPath);

            // Assigning the writer to the field lets the output handler reach it. The log goes to
            // logPath, not to the temp build folder.
            using (buildLog = new StreamWriter(logPath + "\\buildlog.txt"))
            {
                var buildArgs = new StringBuilder();
                buildArgs.Append("-compile");
                buildArgs.Append(" -verbose");
                buildArgs.Append(" -logger=machine ");
                buildArgs.Append(" -hardware \"{arduinobasedir}\\hardware\" ");
                buildArgs.Append(" -tools \"{arduinobasedir}\\tools-builder\" ");
                buildArgs.Append(" -tools \"{arduinobasedir}\\hardware\\tools\\avr\" ");
                buildArgs.Append(" -built-in-libraries \"{arduinobasedir}\\libraries\" ");
                buildArgs.Append(" -fqbn={board} ");
                buildArgs.Append(" -ide-version=10613 ");
                buildArgs.Append(" -build-path \"{builddir}\" ");
                buildArgs.Append(" -warnings=null ");
                buildArgs.Append(" -prefs=build.warn_data_percentage=75 ");
                buildArgs.Append(" \"-prefs=runtime.tools.avrdude.path={arduinobasedir}\\hardware\\tools\\avr\" ");
                buildArgs.Append(" \"-prefs=runtime.tools.avr-gcc.path={arduinobasedir}\\hardware\\tools\\avr\" ");
                buildArgs.Append(" \"" + new FileInfo(filename).FullName + "\"");

                // Placeholders are filled after the whole string is built: {arduinobasedir}
                // becomes the IDE path, {builddir} the temp folder, and {board} the custom board
                // FQBN.
                var arguments = buildArgs.ToString().Replace("{arduinobasedir}", ArduinoIdePath).Replace("{builddir}", buildPath).Replace("{board}", "arduino:avr:" + CustomBoardName());

                var startInfo = new ProcessStartInfo
                {
                    FileName = new FileInfo(Path.Combine(ArduinoIdePath, "arduino-builder.exe")).FullName,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Arguments = arguments,
                    CreateNoWindow = true
                };

                var buildProcess = Process.Start(startInfo);
                buildProcess.OutputDataReceived += BuildProcess_OutputDataReceived;
                buildProcess.ErrorDataReceived += BuildProcess_OutputDataReceived;
                // Both streams go to the same handler and are read asynchronously, so a full pipe
                // cannot stall the builder.
                buildProcess.BeginOutputReadLine();
                buildProcess.BeginErrorReadLine();
                // WaitForExit runs on a pool thread so the caller's thread stays free. Without a
                // timeout it also waits until the redirected output has been read.
                await Task.Run(() => buildProcess.WaitForExit());

                // On failure the log is closed so its contents are flushed, then opened with its
                // default program, and an exception is thrown.
                if (buildProcess.ExitCode != 0)
                {
                    buildLog.Close();
                    Process.Start(logPath + "\\buildlog.txt");
                    throw new Exception("Compilation failed");
                }

                return File.ReadAllBytes(hexfile);
            }
        }

        private StreamWriter buildLog;
        private readonly object buildLogLock = new object();
        /// <summary>
        /// Standard output and error events can arrive on different threads at once, so the lock
        /// serializes writes. Blank and whitespace-only lines are dropped.
        /// </summary>
        private void BuildProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null && !string.IsNullOrWhiteSpace(e.Data))
            {
                lock (buildLogLock)
                {
                    // The null-conditional skips writing if no build has assigned a writer yet.
                    buildLog?.WriteLine(e.Data);
                }
            }
        }
    }
}
