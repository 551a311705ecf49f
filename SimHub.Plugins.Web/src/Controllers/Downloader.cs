/*
 * Downloads a URL in the background into a temporary file, then moves that file to the target
 * path. Any existing target is kept as a .bak copy until the move succeeds. Start returns at once
 * because the work runs through Task.Run. Progress is updated while the bytes are copied, and
 * Completed runs only after the file is in place. Any exception is logged, and in that case
 * Completed is not invoked.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using static SimHub.Logging;
using System.IO;

namespace SimHub.Plugins.Web.Controllers
{

    public class Downloader
    {
        public bool Running;

        public Downloader(string url, string target, Action completed)
        {
            this.Url = url;
            this.Target = target;
            this.Completed = completed;
        }

        public long Progress { get; private set; }

        public void Start()
        {
            Task.Run(async () => {
                try
                {
                    WebClient client = new WebClient();
                    byte[] buffer = new byte[1024];
                    long bytes = 0;
                    string tempfile = Path.GetTempFileName();
                    using(FileStream file = File.OpenWrite(tempfile)) {
                        using(Stream stream = await client.OpenReadTaskAsync(Url)) {

                            long total = -1;
                            // If Content-Length is missing or not a number, TryParse leaves total
                            // at 0, so Progress stays 0 for the whole download.
                            long.TryParse(client.ResponseHeaders[HttpResponseHeader.ContentLength], out total);

                            while (true) {
                                long e = await stream.ReadAsync(buffer, 0, buffer.Length);
                                if(e == 0) {
                                    break;
                                }

                                file.Write(buffer, 0, (int)e);
                                bytes += e;

                                // Progress is a whole-number percentage: 512 of 2048 bytes gives
                                // 100*512/2048 = 25; multiplying first keeps the integer division
                                // from truncating to 0.
                                Progress = total <= 0 ? 0 : 100 * bytes / total;
                            }
                        }
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(Target));

                    // File.Move throws when its destination exists, so a stale .bak is cleared and
                    // the old target moved aside before the new file takes its place.
                    if (File.Exists(Target + ".bak")){
                        File.Delete(Target + ".bak");
                    }

                    if (File.Exists(Target))
                    {
                        File.Move(Target, Target + ".bak");
                    }
                    
                    File.Move(tempfile, Target);
                    
                    if (File.Exists(Target + ".bak"))
                    {
                        File.Delete(Target + ".bak");
                    }

                    // Runs on the thread-pool thread that did the download, not the caller's
                    // thread.
                    Completed?.Invoke();


                }
                catch(Exception e) {
                    Current.Error("Error while downloading file to " + Target + " " + e.ToString());
                }
            });
        }

        public string Url { get; }
        public string Target { get; }
        public Action Completed { get; }
    }
}
