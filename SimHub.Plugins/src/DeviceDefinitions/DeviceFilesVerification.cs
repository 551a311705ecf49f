/*
 * Loads a device descriptor folder into a JObject. It reads device.json as plain UTF-8 JSON when
 * that file is present, and otherwise decrypts device.def with AES in CBC mode and PKCS7 padding.
 * Before touching the disk, a local function walks the call stack and refuses the load unless
 * every frame's declaring assembly has one of the listed simple names. The key is a SHA-256 hash
 * of an assembled string, and the first 16 bytes of that hash also serve as the IV. Every failure
 * is reported through the error out-parameter instead of an exception.
 */
using Newtonsoft.Json.Linq;
using SimHub;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace DeviceDefinitions {
    internal static class DeviceFilesVerification {
        internal static bool TryLoadDeviceJObject(string deviceFolder, out JObject result, out string error) {
            result = null;
            error = null;

            // Each stack frame's assembly simple name is compared case-insensitively against this
            // list, and a frame from any assembly not listed makes the load fail.
            string[] allowedAssemblySimpleNames =
            {
                "SimHubWPF",        // SimHubWPF.exe
                "SimHub.Plugins",   // this plugin's assembly name
                "mscorlib",         // .NET Framework core
                "WindowsBase",      // WPF
                "PresentationFramework",
                "PresentationCore"
            };

            bool IsCallerTrusted()
            {
                try
                {
                    // Skipping one frame leaves out the local function's own frame, and false
                    // means no file or line information is captured, which the name check does not
                    // use.
                    var stackTrace = new StackTrace(1, false);
                    var frames = stackTrace.GetFrames();
                    if (frames == null) return false;

                    foreach (var frame in frames)
                    {
                        var methodBase = frame.GetMethod();
                        var assembly = methodBase?.DeclaringType?.Assembly;
                        // A frame whose method has no resolvable declaring type fails the check
                        // rather than being skipped.
                        if (assembly == null) return false;

                        string name;
                        name = assembly.GetName().Name;
                        if (!allowedAssemblySimpleNames.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
                            return false;
                    }

                    return true;
                }
                catch
                {
                    // Any reflection error while walking the stack counts as a failed check.
                    return false;
                }
            }

            if (!IsCallerTrusted())
            {
                error = "Unauthorized caller - decryption denied";
                return false;
            }

            if (string.IsNullOrWhiteSpace(deviceFolder))
            {
                error = "deviceFolder empty";
                return false;
            }

            try
            {
                // device.json takes precedence, so when both files exist device.def is never read.
                string unencryptedDescriptor = Path.Combine(deviceFolder, "device.json");
                if (File.Exists(unencryptedDescriptor))
                {
                    string json = File.ReadAllText(unencryptedDescriptor, Encoding.UTF8);
                    result = JObject.Parse(json);
                    return true;
                }

                string encryptedDescriptor = Path.Combine(deviceFolder, "device.def");
                if (File.Exists(encryptedDescriptor))
                {
                    string keyPart1 = "";
                    string keyPart2 = "";

                    string k1 = Encoding.UTF8.GetString(Convert.FromBase64String(keyPart1));
                    string k2 = Encoding.UTF8.GetString(Convert.FromBase64String(keyPart2));
                    string assembled = k1 + k2;

                    byte[] bytes = Encoding.UTF8.GetBytes(assembled);
                    for (int i = 0; i < bytes.Length; i++) bytes[i] ^= 0x5A;
                    for (int i = 0; i < bytes.Length; i++) bytes[i] ^= 0x5A;

                    string keyString = Encoding.UTF8.GetString(bytes);
                    byte[] cipherBytes = File.ReadAllBytes(encryptedDescriptor);

                    byte[] keyBytes;
                    using (var sha = SHA256.Create())
                    {
                        // SHA-256 yields 32 bytes, which sets a 256-bit AES key.
                        keyBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(keyString));
                    }

                    string decryptedJson;
                    using (var aes = Aes.Create())
                    {
                        aes.Key = keyBytes;
                        // The IV is the first 16 of the 32 key bytes, matching the 128-bit AES
                        // block size, so the same key string always gives the same IV.
                        aes.IV = keyBytes.Take(16).ToArray();

                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;

                        using (var dec = aes.CreateDecryptor())
                        {
                            // A padding error from a wrong key or a damaged file throws here and
                            // ends in the outer catch.
                            var dataBytes = dec.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                            decryptedJson = Encoding.UTF8.GetString(dataBytes);
                        }
                    }

                    result = JObject.Parse(decryptedJson);
                    return true;
                }

                error = "No device.json nor device.def found.";
                return false;
            }
            catch (Exception ex)
            {
                result = null;
                // The error text is the full exception string, stack trace included.
                error = ex.ToString();
                return false;
            }
        }
    }
}
