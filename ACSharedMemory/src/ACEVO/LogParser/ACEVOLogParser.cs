/*
 * Follows a growing text log on a background thread and reports through CarChanged which car
 * folder the log last named. Every 200 ms the worker opens the file if needed, reads bytes past
 * the saved offset, splits them into whole lines and keeps the unfinished tail for the next pass.
 * While the existing content is first read, only the last match is kept and reported once
 * afterward. Later matches are reported as they arrive, and a deleted or shrunken file resets this
 * so the log is scanned from the start.
 */
using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;

namespace ACSharedMemory.ACEVO.LogParser {
    public sealed class ACEVOLogParser : IDisposable {
        /// <summary>
        /// Raised on the worker thread, and with null when a reported car is lost because the file
        /// vanished or shrank.
        /// </summary>
        public event Action<string> CarChanged;

        private readonly string _filePath;
        /// <summary>
        /// Captures the single folder segment between cars\ and \presets\, so a line holding
        /// content\cars\foo\presets\x gives foo.
        /// </summary>
        private readonly Regex CarRegex = new Regex(@"content\\cars\\([^\\]+)\\presets\\", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private Thread _workerThread;
        private bool _running;

        private FileStream _fs;
        private long _lastPosition;
        private string _partialLine = "";

        private string _currentCar;
        private string _lastDetectedCar;
        /// <summary>
        /// False while the file is read from the start; matches then only update _lastDetectedCar,
        /// so older cars in the log raise no events.
        /// </summary>
        private bool _initialLoadDone = false;

        public ACEVOLogParser(string filePath) {
            _filePath = filePath;
            _running = true;

            _workerThread = new Thread(WorkerLoop) {
                IsBackground = true,
                Name = "CarLogDetector"
            };
            _workerThread.Start();
        }

        #region main loop
        private void WorkerLoop() {
            while (_running) {
                try {
                    EnsureStreamOpen();

                    if (_fs != null)
                        ReadAvailableBytes();
                }
                catch {
                }

                // Runs after success and after a swallowed failure alike, so a lasting error is
                // retried at most five times a second.
                Thread.Sleep(200);
            }
        }

        private void EnsureStreamOpen() {
            if (!File.Exists(_filePath)) {
                CloseStream();
                ResetState();
                return;
            }

            if (_fs == null) {
                try {
                    _fs = new FileStream(
                        _filePath,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.ReadWrite | FileShare.Delete
                    );

                    _lastPosition = 0;
                    _partialLine = "";
                    _lastDetectedCar = null;
                    _initialLoadDone = false;
                }
                catch {
                    _fs = null;
                }
            } else if (_fs.Length < _lastPosition) {
                ResetState();
                _lastPosition = 0;
                _partialLine = "";
            }
        }

        private void CloseStream() {
            try { _fs?.Dispose(); }
            catch {
            }
            _fs = null;
        }

        /// <summary>
        /// Leaves _currentCar alone when the initial read never finished, so no null is sent for a
        /// car that was never reported.
        /// </summary>
        private void ResetState() {
            _lastDetectedCar = null;

            // IMPORTANTE: se estávamos com um carro válido, sinaliza que ficou null
            if (_initialLoadDone && _currentCar != null) {
                _currentCar = null;
                CarChanged?.Invoke(null);
            }

            _initialLoadDone = false;
        }
        #endregion main loop

        #region log verifier
        private void ReadAvailableBytes() {
            if (_fs == null) return;

            _fs.Seek(_lastPosition, SeekOrigin.Begin);

            byte[] buf = new byte[4096];
            int read;

            while ((read = _fs.Read(buf, 0, buf.Length)) > 0)
                ProcessNewBytes(buf, read);

            _lastPosition = _fs.Position;

            // After the first full pass over a log naming X then Y, _lastDetectedCar is Y and one
            // event with Y fires; if _currentCar already equals Y, as after reopening the file,
            // nothing fires.
            if (!_initialLoadDone) {
                _initialLoadDone = true;

                if (!StringEquals(_currentCar, _lastDetectedCar)) {
                    _currentCar = _lastDetectedCar;
                    if (_currentCar != null)
                        CarChanged?.Invoke(_currentCar);
                }
            }
        }

        private static bool StringEquals(string a, string b)
            => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private void ProcessNewBytes(byte[] buffer, int count) {
            string chunk = Encoding.UTF8.GetString(buffer, 0, count);
            _partialLine += chunk;

            // Splitting a\nb gives [a, b]: a is processed and b stays in _partialLine until its
            // newline arrives; empty lines are skipped.
            string[] parts = _partialLine.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            for (int i = 0; i < parts.Length - 1; i++) {
                if (parts[i].Length > 0)
                    ProcessLine(parts[i]);
            }

            _partialLine = parts[parts.Length - 1];
        }

        private void ProcessLine(string line) {
            if (line.IndexOf("Set new car", StringComparison.OrdinalIgnoreCase) < 0)
                return;

            var m = CarRegex.Match(line);
            if (!m.Success)
                return;

            string carName = m.Groups[1].Value;

            if (!_initialLoadDone) {
                _lastDetectedCar = carName;
                return;
            }

            // The comparison ignores case, so a name that differs only in case raises no event.
            if (!StringEquals(_currentCar, carName)) {
                _currentCar = carName;
                CarChanged?.Invoke(carName);
            }
        }
        #endregion log verifier

        #region disposal

        /// <summary>
        /// Waits at most 500 ms for the worker to see _running as false, then closes the stream.
        /// </summary>
        public void Dispose() {
            _running = false;
            try { _workerThread.Join(500); } catch { }
            CloseStream();
        }

        #endregion disposal
        internal string GetCurrentCar() => _currentCar;
    }
}
