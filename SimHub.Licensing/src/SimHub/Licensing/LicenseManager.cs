/*
 * Keeps process-wide license state: a serialized key is checked by a LicenseValidator built with
 * PublicKey, and the outcome is cached in IsValid, LicensedTo and LicenseId. The static
 * constructor seeds Known with fixed identifiers and starts a background download that appends
 * more. If the current LicenseId then appears in Known, the key is evaluated again and
 * StateChanged is raised. A license whose UserId is in Known counts as invalid, and the first such
 * case shows a message and sends a report built from the id, a registry value and a hash of the
 * machine name.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SimHub.Licensing
{
    public static partial class LicenseManager
    {
        /// <summary>
        /// Each property is expression-bodied, so Get runs again on every access.
        /// </summary>
        private static class Extensions
        {
            public static string StringListKey => Get("wsH8VA+dcRVMWM/dwXCuySnOfTG5SdiUGxywas61EYw7d8EOCUVb/EwTn4PKBkzyyhVZSLnHbBMgNPba2GDGGQEH3vMKSKRZz6RYy8ZbtSg=");

            public static string LicenseListKey => Get("I6K1sRcZf3ajI2cddwXwzzFQMdCMO0DNHQ==");

            public static string RequestKeyHeader => Get("F+Tjo+E=");

            public static string NotifyMessage => Get("d2Dt+6Wtw34t0dGZ+2ffnsBreaXGMKlHRzEnJIt4d9rB0TIqyuqpc2kCCQtGhJqTj2EaYTp9lJPNBKowPQAJFnLC2k6umWifDwllI8m23MyL3+Qf78PgMhuFvs3Pi1spdowQAZXEk1KUpV9w7x5fPs/wJzVZLcmEarRe8D79qvihHGZuRirhZhai3f9FykQYiwmsP/kZsaM=");
        }

        /// <summary>
        /// Identifiers that a license UserId is compared against, ignoring case; the background
        /// task in the static constructor can append to it after startup.
        /// </summary>
        private static List<string> Known;

        private static string _serializedLicense;
        private static LicenseValidator _licenseValidator;

        public static event EventHandler StateChanged;

        public static void SetKey(string key)
        {
            InternalSetKey(key);
        }

        /// <summary>
        /// The validator must be replaced before the three getters run, because each of them reads
        /// _licenseValidator; each getter calls AssertValidLicense on its own.
        /// </summary>
        private static void InternalSetKey(string key)
        {
            _serializedLicense = key;
            _licenseValidator = new LicenseValidator(PublicKey, _serializedLicense);

            // Can show a modal message box, so this call may not return until the user dismisses
            // it.
            IsValid = ValidateLicense();
            LicensedTo = GetLicenseName();
            LicenseId = GetLicenseKey();
        }

        public static string AppVersion { get; set; }

        /// <summary>
        /// Returns true only for a non-blank key that passes AssertValidLicense and whose UserId is
        /// not in Known; any exception gives false.
        /// </summary>
        private static bool ValidateLicense()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_serializedLicense))
                {
                    _licenseValidator.AssertValidLicense();

                    // Both sides are lowercased, so "AbC" in Known matches a UserId of "abc".
                    var isBanned = Known.Any(x => x.ToLower() == _licenseValidator.UserId.ToString().ToLower());
                    if (isBanned)
                    {
                        // notified is static and is never reset here, so the report and message
                        // happen at most once per process, even if several listed keys are set.
                        if (!notified)
                        {
                            notified = true;
                            // The report runs on the thread pool, so the network call does not
                            // hold up the message box.
                            Task.Run(() => { Revoke(_licenseValidator.UserId.ToString()); });
                            MessageBox.Show(Extensions.NotifyMessage);
                        }

                        return false;
                    }

                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the validator's Name, or "UNLICENSED" for a blank key or a failed check.
        /// </summary>
        private static string GetLicenseName()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_serializedLicense))
                {
                    var licenseValidator = _licenseValidator;
                    licenseValidator.AssertValidLicense();

                    return licenseValidator.Name;
                }
            }
            catch
            {
            }
            return "UNLICENSED";
        }

        /// <summary>
        /// Returns UserId as a string, or null for a blank key or a failed check.
        /// </summary>
        private static string GetLicenseKey()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_serializedLicense))
                {
                    var licenseValidator = _licenseValidator;
                    licenseValidator.AssertValidLicense();

                    var id = licenseValidator.UserId;

                    return id.ToString();
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        static LicenseManager()
        {
            Known = new List<string>()
            {
                 "wNzr5rvIhDafFCp/VAm3I/VMztLxqzbkQq3/NGXQ3k4="
                                , "l/TklOle70As+h2tORRBhhQBguxue03knYRMQEq5ckw="
                                , "6ayT8BchIcGqvVYdrIDzP6p3njh0d0XbiHNMo4TT+SU="
                                , "rqMQ8iTs6wKkzMKfUb/zAAX7opORh354Dcv+pP8lkGY="
                                , "CNZ6Q/F+8No08P6l4Boov6ZyktzsLg5REkfoDbzq6ZQ="
                                , "x6OwUXhqAM5Z0vMndLfd9RzjBSX5Pum6j/hoKmX97QI="
                                , "D6k8Yg2dK2IBm5+81aNWe5CM5mMYcjyGEkZWrq8qrMo="
                                , "lL5siw3RgD6CDWfZB4AEfD5ZjMiN3QaKUlzz3bw2GhU="
                                , "b8uqNoQo159uCjRQ7Csc7NlEDOzEtmu6OYebNpcYpos="
                                , "OJoYU5hymbhbHgq1d189I5bGhhrqCXfygnsZtfhMdOY="
                                , "qBEU6tvePkyM/4Pudg2HaRJQGpknlMpQem6ExvixDb4="
                                , "Z0cZ6pxTXIWH2pClXyXJLuKbhg8Vf3p9FYjVh7DKzyU="
                                , "BKaJgy8nIEmMkv0l4g/Y2/wCVJ0AV4P9Lgr4p1Tewkw="
                                , "n8CMawhtfm05iTLKHjdlqlQ1Q7Udkmh6s6iILs1L2dc="
                                , "Nx96NM0kauBsFVe8fzweaPIBSxG1forugBqo7r1+JJ4="
                                , "+4DU7FK20EXNkkIq5Ll8SL/19mIfq+hWzKo3xycK8gg="
                                , "8COowikkMsuOn9SuFf6BZLPeDF9gXuCzDpO8vK1bUEU="
                                , "6K5iYkwJMvZ78yf+W++tpvuvGskaebYbUz8nVMwxaxk="
                                , "oyDM9lm+E9gWsuyhj/xWT+vVEMFI7jRrPOw6Nf3kj20="
                                , "rR+aibVCbC2V8Lv9mpluJrsScCmIfacZCH8qZwi38q8="
                                , "HsS8sqdwemRX7QNSZKvM9OTgSfzq6xPiFQqeCRXaiHI="
                                , "Psfnop7mEgZbWMJo56ZAWlSxAJzhRD4VY4L4gYpJfxQ="
                                , "dP/6L6ETn6tbdR7Cnc31O5Cb7Cs9wLMeODVrUQNZtmM="
                                , "BDglAOyVKe9vpt55APXJ4ZiPD94IEt8iB4ko76aHVSw="
                                , "zFzuCPMDVSpBoonATVQwR+jqf+kgRszXk+qAYp/bdSE="
                                , "2kJogubHTfAoDFS6wfosPfkQJt7hJ5qNnVb05xAKrMU="
                                , "dXPlSod4zQaOeo/Kna9D5V7/Dr4DIBtTxAxTWMUkwvA="
                                , "fLC3QnSyk0q/BchLTghafcp9h2WfvNqvZgwrsAT8ERs="
                                , "wTdrjq/yjCGETwtBWpV2AlOoj7jPAdD0MsxXDkxxfNE="
                                , "ylb/OrBJJg/OWv8X48QxLyxtGyhRNjlUwcNHnSIToI4="
            };
            // _serializedLicense is still null here, so until SetKey is called the validator holds
            // no key.
            _licenseValidator = new LicenseValidator(PublicKey, _serializedLicense);

            // Runs after the constructor returns. Any failure, such as a timeout or no network, is
            // swallowed and leaves Known with only the seeded entries.
            Task.Run(() =>
            {
                try
                {
                    var timeoutWebClient = new TimeoutWebClient();
                    // WebClient timeouts are in milliseconds, so this is 60 seconds.
                    timeoutWebClient.Timeout = 60 * 1000;

                    // The current local time is appended to the address, so the requested URL
                    // differs from run to run.
                    var response = timeoutWebClient.DownloadString($"{Get("rMfJ/+dfLRcuWZ8tdA/MGJsrpBxlEPw/PI/WQAeL")}{DateTime.Now.ToString()}");
                    // Splits on two separators, dropping empty pieces, so "a,,b" style gaps add
                    // nothing.
                    Known.AddRange(response.Split(new string[] { Get("NpWY"), SecondaryListSeparator }, StringSplitOptions.RemoveEmptyEntries));
                    // Before SetKey, LicenseId is null; no ToLower() result equals null, so
                    // nothing matches.
                    if (Known.Any(x => x.ToLower() == LicenseId?.ToLower()))
                    {
                        // Evaluates the same key again so that IsValid turns false and the
                        // one-time report can fire. This happens on the background thread;
                        // listeners then get a null sender.
                        InternalSetKey(_serializedLicense);
                        StateChanged?.Invoke(null, new EventArgs());
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// The server response is ignored, and every exception is swallowed, including a null
        /// AppVersion, which makes GetBytes throw.
        /// </summary>
        private static void Revoke(string id)
        {
            try
            {
                string appVersion = Convert.ToBase64String(Encoding.ASCII.GetBytes(AppVersion));
                var timeoutWebClient = new TimeoutWebClient();
                // 30 seconds.
                timeoutWebClient.Timeout = 30000;

                timeoutWebClient.DownloadString($"{Get("sXdvoabg5bHZ5iM/LYlE1cC6o5VfkyVQ51zZBDkq")}{GetRequestMessage(id)}{Get("df4/bGUO")}{appVersion}");
            }
            catch 
            {
            }
        }

        /// <summary>
        /// WebClient exposes no timeout, so this subclass copies Timeout, in milliseconds, onto
        /// both the connect timeout and the read/write timeout of each request.
        /// </summary>
        class TimeoutWebClient : WebClient
        {
            public int Timeout { get; set; }

            protected override WebRequest GetWebRequest(Uri uri)
            {
                var request = base.GetWebRequest(uri);
                request.Timeout = Timeout;
                ((HttpWebRequest)request).ReadWriteTimeout = Timeout;
                return request;
            }
        }

        /// <summary>
        /// Reads a named value under HKLM in the given view and returns MissingMachineId when the
        /// value is absent. A missing subkey makes sub null, so GetValue throws.
        /// </summary>
        private static object GetRegistryKey(RegistryView registryView)
        {
            using (var lm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            using (var sub = lm.OpenSubKey(Extensions.LicenseListKey, RegistryKeyPermissionCheck.ReadSubTree))
            {
                var value = sub.GetValue(Extensions.StringListKey, MissingMachineId);
                return value;
            }
        }

        /// <summary>
        /// Both views are read before either is checked, so an exception from either one aborts the
        /// call. The 64-bit value wins; if neither view has a value other than MissingMachineId,
        /// this throws.
        /// </summary>
        private static string GetMachineId()
        {
            var RegistryView64 = GetRegistryKey(RegistryView.Registry64);
            var RegistryView32 = GetRegistryKey(RegistryView.Registry32);
            if (RegistryView64 != null && RegistryView64.ToString() != MissingMachineId)
            {
                return RegistryView64.ToString();
            }
            if (RegistryView32 != null && RegistryView32.ToString() != MissingMachineId)
            {
                return RegistryView32.ToString();
            }

            throw new Exception();
        }

        /// <summary>
        /// Formats the 16-byte MD5 of the UTF-8 text as 32 lowercase hex characters.
        /// </summary>
        private static string Hash(string stringToHash)
        {
            using (var md5 = MD5.Create())
            {
                var stringBuilder = new StringBuilder();
                foreach (var t in md5.ComputeHash(Encoding.UTF8.GetBytes(stringToHash))) stringBuilder.Append(t.ToString("x2").ToLower());
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Set only by InternalSetKey; the two properties below follow the same rule.
        /// </summary>
        public static bool IsValid { get; private set; }

        public static string LicensedTo { get; private set; }

        public static string LicenseId { get; private set; }

        /// <summary>
        /// Builds the report's query part. The id, the registry value (held in total) and the
        /// machine-name hash (held in machineId) are each ASCII-encoded, which turns non-ASCII
        /// characters into '?', and then Base64-encoded. If any step throws, for example when no
        /// registry value is found, a fixed fallback string is returned instead.
        /// </summary>
        private static string GetRequestMessage(string serializedLicenseOrKey)
        {
            try
            {
                string encodedTicketId = Convert.ToBase64String(Encoding.ASCII.GetBytes(serializedLicenseOrKey));
                string total = Convert.ToBase64String(Encoding.ASCII.GetBytes(GetMachineId()));
                string machineId = Convert.ToBase64String(Encoding.ASCII.GetBytes(Hash(Environment.MachineName ?? Get("xLOF"))));
                return $"{Extensions.RequestKeyHeader}{Uri.EscapeUriString(encodedTicketId)}{Get("nr4w8w==")}{Uri.EscapeUriString(total)}{Get("W3Of")}{machineId}";
            }
            catch (Exception)
            {
                return Get("9243Ei7/lWImcDup6DZTmPniLMK3PDU/qf1FDob+");
            }
        }

        /// <summary>
        /// Guards the one-time report in ValidateLicense for the whole process lifetime.
        /// </summary>
        static bool notified;
    }
}
