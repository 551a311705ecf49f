/*
 * Reads Elite Dangerous telemetry from the EliteDangerous64 process using pointer chains loaded
 * from an offsets XML. Construction starts InitializeAsync without awaiting it. That task asks
 * GitHub for the newest commit touching the offsets file, and downloads and validates the file
 * when the stored SHA differs. It then loads the local copy, falls back to the backup, and lets an
 * override file win. When the memory reader first connects, a valid version-specific XML for the
 * game's product version replaces Pointers. Until Pointers is set, IsRunning is false and
 * GetTelemetry returns zeros.
 */
using GameReaderCommon;
using GSIReader.EliteDangerous.Pointers;
using Newtonsoft.Json.Linq;
using SimHub;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace GSIReader.EliteDangerous
{
    public class EliteDangerousReader : IDisposable
    {
        private readonly MemoryReaderWow64 memoryReader;

        static readonly Action<string> LogInfo = (msg) => Logging.Current.Info($"[EliteDangerousReader] {msg}");
        static readonly Action<string> LogError = (msg) => Logging.Current.Error($"[EliteDangerousReader] {msg}");

        private const string RepoOwner = "pointer-maintainer";
        private const string RepoName = "EliteDangerous-Motion-Pointer";
        private const string FilePathInRepo = "EliteDangerous64_Offsets.xml";

        /// <summary>
        /// per_page=1 limits the response to the single newest commit that touched the offsets
        /// file. Its SHA is compared with the one stored beside the local copy.
        /// </summary>
        static readonly string CommitsApiUrl =
     $"https://api.github.com/repos/{RepoOwner}/{RepoName}/commits?path={FilePathInRepo}&page=1&per_page=1";


        static readonly string RawUrl =
            $"https://raw.githubusercontent.com/{RepoOwner}/{RepoName}/main/{FilePathInRepo}";

        /// <summary>
        /// Relative paths, so they resolve against the process's current directory.
        /// </summary>
        private static readonly string LocalDir = Path.Combine("_Addons", "GamePlugins", "EliteDangerous");

        private static readonly string LocalXmlPath = Path.Combine(LocalDir, "Offsets", $"EliteDangerous64_Offsets.xml");
        private static readonly string LocalShaPath = Path.Combine(LocalDir, "Offsets", $"EliteDangerous64_Offsets.xml.sha");
        private static readonly string LocalBakPath = Path.Combine(LocalDir, "Offsets", $"EliteDangerous64_Offsets.xml.bak");
        private static readonly string OverrideXmlPath = Path.Combine(LocalDir, "Override", $"EliteDangerous64_Offsets.xml");

        public PointersDocument Pointers { get; private set; }
        /// <summary>
        /// Started at construction. GetTelemetry stamps each packet with its elapsed time, which
        /// the manager uses as its integration clock.
        /// </summary>
        Stopwatch sw = Stopwatch.StartNew();

        public EliteDangerousReader()
        {
            memoryReader = new MemoryReaderWow64("EliteDangerous64");
            memoryReader.InitialConnect += MemoryReader_InitialConnect;
            _ = InitializeAsync();
        }

        private void MemoryReader_InitialConnect(object sender, EventArgs e)
        {
            try
            {
                var ver = FileVersionInfo.GetVersionInfo(memoryReader.ProcessPath);
                Logging.Current.Info("Reading from Elite dangerous " + ver.ProductVersion);
                // A Versions folder under the add-on directory, with one subfolder per
                // ProductVersion, holds version-specific offsets.
                var versionSpecificXml = Path.Combine(LocalDir, "Versions", ver.ProductVersion, FilePathInRepo);
                if (File.Exists(versionSpecificXml))
                {
                    if (TryLoadPointersFrom(versionSpecificXml, out var v))
                    {
                        LogInfo($"Loaded Version {ver.ProductVersion} specific XML.");
                        Pointers = v;
                    }
                    else
                    {
                        LogError($"Version {ver.ProductVersion} specific XML failed to load.");
                    }
                }
                else
                {
                    LogInfo($"No specific pointers found for  {ver.ProductVersion}.");
                }
            }
            catch (Exception ex)
            {

            }
        }

        private async Task InitializeAsync()
        {
            try
            {
                // Creates the folders that the downloader and the override lookup expect.
                // CreateDirectory does nothing for folders that already exist.
                Directory.CreateDirectory(LocalDir);
                Directory.CreateDirectory(Path.Combine(LocalDir, "Override"));
                Directory.CreateDirectory(Path.Combine(LocalDir, "Offsets"));
                await EnsureLatestOffsetsByCommitAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LogError($"Update check failed: {ex.Message}");
            }

            // Runs even when the update check threw, so a previously downloaded file or its backup
            // is still used offline.
            if (!TryLoadPointersFrom(LocalXmlPath, out var pointers))
            {
                LogInfo("Current XML failed to load, trying backup…");
                if (!TryLoadPointersFrom(LocalBakPath, out pointers))
                {
                    LogError("Backup XML also failed to load.");
                }
            }

            // A valid override replaces whatever was loaded above; an invalid one leaves that
            // result in place.
            if (File.Exists(OverrideXmlPath))
            {
                if (TryLoadPointersFrom(OverrideXmlPath, out var ov))
                {
                    LogError("Loaded override XML.");
                    pointers = ov;
                }
                else
                {
                    LogError("Override XML failed to load.");
                }
            }

            // Assigned once at the end, after the source has been chosen. It is null if every
            // source failed.
            Pointers = pointers;
        }

        /// <summary>
        /// Also used to validate a fresh download. A missing file, a null document or one with no
        /// games all count as failure, and load exceptions are logged rather than thrown.
        /// </summary>
        private static bool TryLoadPointersFrom(string path, out PointersDocument doc)
        {
            doc = null;
            try
            {
                if (!File.Exists(path)) return false;
                var d = PointersDocument.Load(path);
                if (d?.Games == null || !d.Games.Any()) return false;
                doc = d;
                return true;
            }
            catch (Exception ex)
            {
                LogError($"Load failed '{path}': {ex.Message}");
                return false;
            }
        }


        private static async Task EnsureLatestOffsetsByCommitAsync()
        {
            var (latestSha, latestDateUtc) = await GetLatestCommitInfoAsync().ConfigureAwait(false);

            if (string.IsNullOrEmpty(latestSha))
            {
                LogInfo("Could not retrieve latest commit info; keeping existing file.");
                return;
            }

            // Trimmed so that a trailing newline in the stored file does not break the comparison.
            string localSha = File.Exists(LocalShaPath) ? File.ReadAllText(LocalShaPath).Trim() : null;

            // The download is skipped only when both the XML and a matching SHA exist. A missing
            // XML forces a download even when the SHA matches.
            if (File.Exists(LocalXmlPath) && string.Equals(latestSha, localSha, StringComparison.OrdinalIgnoreCase))
            {
                string shaDateStr = latestDateUtc.HasValue ? latestDateUtc.Value.ToString("u") + " UTC" : "unknown date";
                LogInfo($"Offsets up-to-date (SHA {latestSha}, committed {shaDateStr}).");
                return;
            }

            // The download goes to a temporary file first, so the current XML is replaced only
            // after the new one parses.
            string tmp = LocalXmlPath + ".tmp";
            try
            {
                byte[] bytes;
                using (var http = CreateHttpClient())
                {
                    bytes = await http.GetByteArrayAsync(RawUrl).ConfigureAwait(false);
                    if (bytes == null || bytes.Length == 0) throw new InvalidDataException("Downloaded file is empty.");

                    File.WriteAllBytes(tmp, bytes);

                }

                if (!TryLoadPointersFrom(tmp, out _))
                    throw new InvalidDataException("Downloaded XML is invalid or empty.");

                if (File.Exists(LocalXmlPath))
                {
                    // A failed backup copy is ignored; the update proceeds and any older .bak
                    // stays.
                    try { File.Copy(LocalXmlPath, LocalBakPath, true); } catch { }
                }

                File.Copy(tmp, LocalXmlPath, true);

                if (latestDateUtc.HasValue)
                {
                    try { File.SetLastWriteTimeUtc(LocalXmlPath, latestDateUtc.Value); } catch { }
                }

                // The SHA is written last, so if any earlier step throws, the stored SHA still
                // mismatches and the next start retries the download.
                File.WriteAllText(LocalShaPath, latestSha ?? string.Empty);

                string commitDateStr = latestDateUtc.HasValue ? latestDateUtc.Value.ToString("u") + " UTC" : "unknown date";
                LogInfo($"Updated offsets (SHA {latestSha}, committed {commitDateStr}).");
            }
            catch (Exception ex)
            {
                LogError("Update failed; keeping existing file. " + ex.Message);
            }
            finally
            {
                // Removes the temporary file whether the update succeeded or not.
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
            }
        }

        /// <summary>
        /// Returns (null, null) on HTTP failure, malformed JSON or an empty array. A missing or
        /// unparsable date yields the SHA with a null date.
        /// </summary>
        private static async Task<(string sha, DateTime? commitDateUtc)> GetLatestCommitInfoAsync()
        {
            using (var http = CreateHttpClient())
            {
                string body;
                try
                {
                    body = await http.GetStringAsync(CommitsApiUrl).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    LogError($"GetLatestCommitInfo HTTP failed: {ex.Message}");
                    return (null, null);
                }

                try
                {
                    var arr = JArray.Parse(body);
                    if (arr.Count == 0) return (null, null);

                    string sha = arr[0]["sha"]?.ToString();
                    string dateStr = arr[0]["commit"]?["committer"]?["date"]?.ToString();

                    DateTime? commitDateUtc = null;
                    // The committer date is converted to UTC for the file timestamp and the log
                    // text.
                    if (DateTime.TryParse(dateStr, out var parsed))
                        commitDateUtc = parsed.ToUniversalTime();

                    return (sha, commitDateUtc);
                }
                catch (Exception ex)
                {
                    LogError($"GetLatestCommitInfo parse failed: {ex.Message}");
                    return (null, null);
                }
            }
        }

        private static HttpClient CreateHttpClient()
        {
            // The 3 s timeout keeps a blocked network from stalling initialization for long.
            // GitHub's API rejects requests that lack a User-Agent header.
            var http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("SimHub/ElitePointersUpdater");
            return http;
        }

        public bool IsRunning()
        {
            // Requires loaded pointers, an opened process, and an executable path that contains
            // one of two markers, compared in lower case.
            return Pointers != null && 
                memoryReader.TryOpenProcess()
                && (memoryReader.ProcessPath.ToLower().Contains("odyssey") || memoryReader.ProcessPath.ToLower().Contains("forc-fdev-do-38-in-40"));
        }

        public EliteDangerousTelemetry GetTelemetry()
        {
            var telemetry = new EliteDangerousTelemetry();

            if (Pointers == null)
            {
                return telemetry;
            }

            // Only the game entry named exactly Odyssey is used; any other entries are ignored.
            var edPointers = Pointers.Games.FirstOrDefault(i => i.GameName == "Odyssey");

            if (edPointers == null)
            {
                return telemetry;
            }

            // Every public field is tried by name, and the chain lookup ignores case. Fields
            // without a chain keep their default 0 or false.
            foreach (var field in telemetry.GetType().GetFields())
            {
                if (edPointers.TryGetChain(field.Name, out var chain))
                {
                    if(chain == null)
                        continue;
                    // The cast to double? combined with ?? 0.0 turns a read that yields null into
                    // 0.
                    field.SetValue(telemetry, (double?)memoryReader.ReadFloat(true, chain.Offsets.ToArray()) ?? 0.0);
                }
            }

            telemetry.CapturedAt = sw.Elapsed;
            return telemetry;
        }

        public void Dispose()
        {
            memoryReader?.Dispose();
        }
    }
}
