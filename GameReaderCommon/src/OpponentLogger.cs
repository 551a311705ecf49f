/*
 * Writes one semicolon-separated CSV file per opponent in a folder under Logs\Opponents named by
 * the session id, relative to the working directory, through writers kept open in a static map.
 * SetCurrentSessionId must run first, since Log builds file paths from LastSessionid. Switching to
 * a different id disposes and forgets every open writer, so the next Log call for each opponent
 * opens a file in the new folder.
 */
using System.Collections.Generic;
using System.IO;
using TaltaZa.Extensions;

namespace GameReaderCommon
{
    internal class OpponentLogger
    {
        private static Dictionary<string, StreamWriter> loggers = new Dictionary<string, StreamWriter>();

        public static System.Guid LastSessionid { get; private set; }

        public static void SetCurrentSessionId(System.Guid sessionId)
        {
            if (!Directory.Exists("Logs\\Opponents\\" + sessionId))
                Directory.CreateDirectory("Logs\\Opponents\\" + sessionId);

            if (LastSessionid != sessionId)
            {
                foreach (var item in loggers)
                {
                    item.Value.Dispose();
                }

                loggers.Clear();
            }

            LastSessionid = sessionId;
        }

        public static void Log(Opponent opponent)
        {
            var writter = loggers.GetOrAdd(opponent.Id, () => 
            {
                var extraHeaders = opponent.GetLoggerExtraColumnsHeaders();
                // FileMode.CreateNew fails if the file already exists, so each opponent id gets a
                // single file per session folder.
                var streamWriter = new StreamWriter(new FileStream("Logs\\Opponents\\" + LastSessionid + "\\" + opponent.Id + ".csv", FileMode.CreateNew, FileAccess.Write));

                streamWriter.Write("CurrentLap;TrackPositionPercent;CurrentLapHighPrecision");

                if (!string.IsNullOrEmpty(extraHeaders))
                    streamWriter.Write(";" + extraHeaders);

                return streamWriter;
            });

            // Each row starts with a line break that ends the header or the previous row, null
            // values are written as 0, and the row is flushed so it reaches the file at once.
            writter.WriteLine();
            writter.Write(opponent.CurrentLap.GetValueOrDefault(0) + ";");
            writter.Write(opponent.TrackPositionPercent.GetValueOrDefault(0) + ";");
            writter.Write(opponent.CurrentLapHighPrecision.GetValueOrDefault(0) + "");

            var extraValues = opponent.GetLoggerExtraColumnsValues();

            if (!string.IsNullOrEmpty(extraValues))
                writter.Write(";" + extraValues);

            writter.Flush();
        }
    }
}
