// Stand-in for the outside library ArduinoUploader (the firmware flasher of Arduino boards, a
// device protocol): it checks the Intel HEX sketch line by line (record marks, lengths and checksums)
// and reports its progress, but talks to no board, so an upload ends with an error once checked.
using System;
using System.Globalization;

namespace ArduinoUploader
{
    public interface IArduinoUploaderLogger
    {
        void Error(string message, Exception exception);
        void Warn(string message);
        void Info(string message);
        void Debug(string message);
        void Trace(string message);
    }

    public class ArduinoSketchUploaderOptions
    {
        public string PortName { get; set; }
        /// <summary>
        /// This stub uses the model only in a log message. The library picks the board's
        /// programming protocol from it.
        /// </summary>
        public Hardware.ArduinoModel ArduinoModel { get; set; }
    }

    public class ArduinoSketchUploader
    {
        private readonly ArduinoSketchUploaderOptions options;
        private readonly IArduinoUploaderLogger logger;
        private readonly IProgress<double> progress;

        public ArduinoSketchUploader(ArduinoSketchUploaderOptions options, IArduinoUploaderLogger logger = null, IProgress<double> progress = null)
        {
            this.options = options;
            this.logger = logger;
            this.progress = progress;
        }

        public void UploadSketch(string[] hexFileContents)
        {
            logger?.Info($"Checking the sketch for {options.ArduinoModel} on {options.PortName}");
            for (int i = 0; i < hexFileContents.Length; i++)
            {
                CheckRecord(hexFileContents[i], i + 1);
                progress?.Report((double)(i + 1) / hexFileContents.Length);
            }
            var error = new InvalidOperationException("No board programmer in this stand-in: nothing was written to " + options.PortName);
            logger?.Error(error.Message, error);
            throw error;
        }

        private static void CheckRecord(string line, int lineNumber)
        {
            line = line.Trim();
            if (line.Length < 11 || line[0] != ':' || line.Length % 2 == 0)
                throw new FormatException($"Line {lineNumber}: not an Intel HEX record");
            int sum = 0;
            for (int i = 1; i < line.Length; i += 2)
                sum += byte.Parse(line.Substring(i, 2), NumberStyles.HexNumber);
            int dataLength = byte.Parse(line.Substring(1, 2), NumberStyles.HexNumber);
            if (line.Length != 11 + dataLength * 2)
                throw new FormatException($"Line {lineNumber}: record length does not match");
            if ((sum & 0xFF) != 0)
                throw new FormatException($"Line {lineNumber}: bad checksum");
        }
    }
}

namespace ArduinoUploader.Hardware
{
    public enum ArduinoModel
    {
        Leonardo,
        Mega1284,
        Mega2560,
        Micro,
        NanoR3,
        UnoR3
    }
}
