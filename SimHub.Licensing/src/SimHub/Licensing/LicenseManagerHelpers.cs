/*
 * Builds a machine-bound activation request and sends it over HTTP. GetUniqueKey reads a machine
 * identifier from the LocalMachine registry, and BuildActivationUrl Base64-encodes the caller's
 * value, that identifier and an MD5 hex of the machine name into a query string. OpenUrl wraps
 * that string with a.g pieces, appends the Base64 of AppVersion, and fetches it with a 30-second
 * timeout, discarding the response. AppVersion must be set before OpenUrl, or GetBytes throws and
 * the swallowed exception means nothing is sent.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace SimHub.Licensing
{
    public static class LicenseManagerHelpers
    {
        private static string _AppVersion;
        public static string AppVersion { get => _AppVersion; set => _AppVersion = value; }

        /// <summary>
        /// Reads one value from a LocalMachine subkey in the given registry view; when the value is
        /// absent, the a.g.풹() default comes back instead of null.
        /// </summary>
        internal static object GetMachineGuid(RegistryView view)
        {
            using (var rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (var key = rk.OpenSubKey(a.g.풥(), RegistryKeyPermissionCheck.ReadSubTree))
                return key.GetValue(a.g.풙(), a.g.풹());
        }

        internal static void OpenUrl(string url)
            {
                try
                {
                    // The caught exceptions include a null AppVersion and any network failure or
                    // timeout.
                    var appFingerprint = Convert.ToBase64String(Encoding.ASCII.GetBytes(AppVersion));
                    var urlToOpen = $"{a.g.풺()}{LicenseManagerHelpers.BuildActivationUrl(url)}{a.g.풜()}{appFingerprint}";
                    var wc = new WebClientWithTimeout();
                    // Milliseconds, so 30 seconds for both the request and the response stream.
                    wc.Timeout = 30000;
                    wc.DownloadString(urlToOpen);
                }
                catch(Exception)
                {
                    
                }
            }

        /// <summary>
        /// Both views are always read, but the 64-bit one wins; a result equal to the GetValue
        /// default counts as missing. If neither view yields a value it throws, which
        /// BuildActivationUrl turns into its fallback string.
        /// </summary>
        internal static string GetUniqueKey()
        {
            var machineGuid = GetMachineGuid(RegistryView.Registry64);
            var value32 = GetMachineGuid(RegistryView.Registry32);
            if (machineGuid != null && machineGuid.ToString() != a.g.풹())
                return machineGuid.ToString();
            if (value32 != null && value32.ToString() != a.g.풹())
                return value32.ToString();
            throw new Exception();
        }
        
        /// <summary>
        /// Hashes the UTF-8 bytes and formats each of the 16 hash bytes with the a.g.푩() format,
        /// lowercased.
        /// </summary>
        internal static string GetMd5String(string pString)
        {
            using (MD5 md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var by in md5.ComputeHash(Encoding.UTF8.GetBytes(pString)))
                    sb.Append(by.ToString(a.g.푩()).ToLower());
                return sb.ToString();
            }
        }

        /// <summary>
        /// Any exception, such as GetUniqueKey finding no identifier, yields a.g.풸() in place of
        /// the query string.
        /// </summary>
        internal static string BuildActivationUrl(string p)
        {
            try
            {
                string k = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(p));
                string li = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(GetUniqueKey()));
                // A null machine name is replaced by a.g.표() before hashing.
                string m = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(GetMd5String(System.Environment.MachineName ?? a.g.표())));
                return a.g.풑()
                    + System.Uri.EscapeUriString(k)
                    + a.g.푂() + System.Uri.EscapeUriString(li)
                    + a.g.풁() + m;
            }
            catch (System.Exception)
            {
                return a.g.풸();
            }
        }

        internal class WebClientWithTimeout : System.Net.WebClient
        {
            private int _timeout;

            public int Timeout { get => _timeout; set => _timeout = value; }

            /// <summary>
            /// Applies Timeout to both the connection and stream reads and writes; the cast
            /// requires an HTTP or HTTPS uri.
            /// </summary>
            protected override System.Net.WebRequest GetWebRequest(System.Uri uri)
            {
                System.Net.WebRequest w = base.GetWebRequest(uri);
                w.Timeout = Timeout;
                ((System.Net.HttpWebRequest)w).ReadWriteTimeout = Timeout;
                return w;
            }
        }
    }
}
