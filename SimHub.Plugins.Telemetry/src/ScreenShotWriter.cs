/*
 * Encodes a series of bitmaps into an H.264 MP4 by piping them to an external ffmpeg process. The
 * first AddScreenShot call starts ffmpeg, which writes to telemetry\temp.mp4. Every call then
 * writes one BMP-encoded frame to ffmpeg's standard input. Close ends that input and waits for
 * ffmpeg to finish, then renames the file after the lap id.
 */
namespace SimHub.Plugins.Telemetry
{
    using FFMediaToolkit;
    using FFMediaToolkit.Encoding;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    public class ScreenShotWriter : SimHub.Plugins.DataPlugins.Telemetry.IScreenShotWriter
    {
        //watch to use for elapsed time between images
        private Stopwatch stopwatch;
        //image file to write images to
        private MediaOutput file;
        /// <summary>
        /// Null until the first frame arrives and again after Close; AddScreenShot uses this to
        /// decide whether to launch ffmpeg.
        /// </summary>
        private Process ffmpegProc;

        public TimeSpan? CurrentTimeStamp { get; private set; }

        public ScreenShotWriter()
        {

        }

        public int? CurrentScreenShotIndex { get; private set; }

        /// <summary>
        /// starts actual file and ffmpeg writing
        /// </summary>
        /// <param name="bitrate"></param>
        /// <param name="fps"></param>
        /// <param name="outputfilename"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private Process startProcess(int bitrate, int fps, string outputfilename, int width, int height)
        {
            ffmpegProc = new Process();
            ffmpegProc.StartInfo.FileName = "_Addons/ffmpeg/ffmpeg.exe";

            // ffmpeg reads concatenated images from stdin (image2pipe, -i -), and k is appended to
            // the bitrate, so 800000 becomes -maxrate 800000k; -y overwrites an existing temp
            // file.
            ffmpegProc.StartInfo.Arguments = $"-y -f image2pipe -report -i - -movflags faststart -pix_fmt yuv420p -maxrate {bitrate}k  -preset ultrafast " + $" -profile:v main -vcodec libx264 -r {fps} -an \"{new FileInfo(outputfilename).FullName}\"";

            ffmpegProc.StartInfo.WorkingDirectory = new FileInfo(Path.GetDirectoryName(outputfilename)).FullName;

            ffmpegProc.StartInfo.UseShellExecute = false;
            ffmpegProc.StartInfo.CreateNoWindow = true;
            ffmpegProc.StartInfo.RedirectStandardInput = true;
            ffmpegProc.StartInfo.RedirectStandardError = true;
            ffmpegProc.OutputDataReceived += FfmpegProc_OutputDataReceived;
            ffmpegProc.EnableRaisingEvents = true;
            ffmpegProc.Start();
            // Draining redirected stderr asynchronously keeps ffmpeg's log output from filling the
            // pipe and stalling encoding.
            ffmpegProc.BeginErrorReadLine();
            return ffmpegProc;
        }
        private void FfmpegProc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            SimHub.Logging.Current.Info(e.Data);
        }
        public void AddScreenShot(System.Drawing.Bitmap data)
        {
            if (ffmpegProc == null)
            {
                // The path is relative, so it resolves against the current directory.
                ffmpegProc = startProcess(800000, 30, @"telemetry\temp.mp4", data.Width, data.Height);
            }
            

            using (MemoryStream memory = new MemoryStream())
            {
                data.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;

                byte[] imageBytes = memory.ToArray();

                ffmpegProc.StandardInput.BaseStream.Write(imageBytes, 0, imageBytes.Length);
                ffmpegProc.StandardInput.BaseStream.Flush();
            }
        }

        //once telemetry complete close up writing
        public void Close(Guid lapId)
        {
            // Closing stdin tells ffmpeg the input has ended; otherwise WaitForExit would block
            // while ffmpeg waits for more frames.
            ffmpegProc?.StandardInput?.BaseStream?.Close();
            ffmpegProc?.WaitForExit();
            ffmpegProc = null;

            // With an empty lap id the recording stays as temp.mp4, and the next recording
            // overwrites it.
            if (lapId == Guid.Empty) return;

            
            // move temporary file to final lapId.mp4

            if (File.Exists(@"telemetry\temp.mp4")) File.Move(@"telemetry\temp.mp4", $@"telemetry\{lapId}.mp4");
        }
        internal void Suspend()
        {
            if (stopwatch != null)
            {
                stopwatch.Stop();
            }
        }
    }
}
