/*
 * Sends requests to the licensing server over HTTP. Each URL is a fixed prefix, then a query that
 * BuildQuery makes from the activation token, a machine id read from the registry and an MD5 of
 * the machine name, then the app version in Base64. IsAuthorized waits up to 3 seconds and checks
 * the reply for a marker. The three notify methods add a header, wait up to 30 seconds and ignore
 * the reply. Every network call swallows exceptions, so a failure shows up only as false from
 * IsAuthorized.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using SimHub.Licensing;

namespace 맨;

/// <summary>
///     This is executed on client side,
///     it will communicate with the licensing server and retrieve authorization
/// </summary>
internal static class ActivationClient
{
    internal class TimeoutWebClient : WebClient
    {
        private int timeout;

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest webRequest = base.GetWebRequest(uri);
            // The same millisecond value sets both the response timeout and the stream read/write
            // timeout. The cast needs the request to be an HttpWebRequest, which it is for http
            // and https URIs.
            webRequest.Timeout = Timeout;
            ((HttpWebRequest)webRequest).ReadWriteTimeout = Timeout;
            return webRequest;
        }
    }

    /// <summary>
    /// Reads a value under HKLM in the given 64-bit or 32-bit view. The third GetValue argument is
    /// returned when the value is absent. If the subkey is missing, registryKey2 is null and the
    /// call throws.
    /// </summary>
    internal static object ReadRegistryValue(RegistryView registryView)
    {
        using RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
        using RegistryKey registryKey2 = registryKey.OpenSubKey(a.l.맣(), RegistryKeyPermissionCheck.ReadSubTree);
        return registryKey2.GetValue(a.l.맍(), a.l.맞());
    }

    internal static bool IsAuthorized(string activationIdentifierToken)
    {
        try
        {
            string base64String = Convert.ToBase64String(Encoding.ASCII.GetBytes(LicenseManagerHelpersInfo.AppVersion));
            TimeoutWebClient webClient = new TimeoutWebClient();
            webClient.Timeout = 3000;
            string text = webClient.DownloadString(a.l.맲() + BuildQuery(activationIdentifierToken) + a.l.릵() + base64String);
            // The token counts as authorized only if the body contains the marker. Any exception,
            // including a timeout after 3000 ms, goes on to return false.
            return text.Contains(a.l.릷());
        }
        catch { }
        return false;
    }

    internal static void NotifyServer(string activationIdentifierToken)
    {
        try
        {
            string base64String = Convert.ToBase64String(Encoding.ASCII.GetBytes(LicenseManagerHelpersInfo.AppVersion));
            TimeoutWebClient webClient = new TimeoutWebClient();
            webClient.Timeout = 30000;
            webClient.Headers[a.l.릏()] = a.l.릢();
            webClient.DownloadString(a.l.릙() + BuildQuery(activationIdentifierToken) + a.l.릵() + base64String);
        }
        catch { }
    }

    internal static void NotifyServerAlternate(string activationIdentifierToken)
    {
        try
        {
            string base64String = Convert.ToBase64String(Encoding.ASCII.GetBytes(LicenseManagerHelpersInfo.AppVersion));
            TimeoutWebClient webClient = new TimeoutWebClient();
            webClient.Headers[a.l.릏()] = a.l.릢();
            webClient.Timeout = 30000;
            webClient.DownloadString(a.l.맀() + BuildQuery(activationIdentifierToken) + a.l.릵() + base64String);
        }
        catch { }
    }

    internal static void NotifyServerWithSuffix(string activationIdentifierToken)
    {
        try
        {
            string base64String = Convert.ToBase64String(Encoding.ASCII.GetBytes(LicenseManagerHelpersInfo.AppVersion));
            TimeoutWebClient webClient = new TimeoutWebClient();
            webClient.Headers[a.l.릏()] = a.l.릢();
            webClient.Timeout = 30000;
            // The request is the same as in NotifyServerAlternate, with one more fixed suffix
            // after the version parameter.
            webClient.DownloadString(a.l.맊() + BuildQuery(activationIdentifierToken) + a.l.릵() + base64String + a.l.릥());
        }
        catch { }
    }

    internal static string GetMachineId()
    {
        object obj = ReadRegistryValue(RegistryView.Registry64);
        object obj2 = ReadRegistryValue(RegistryView.Registry32);
        // The 64-bit view is tried first, then the 32-bit view. A value equal to the GetValue
        // default counts as missing.
        if (obj != null && !obj.ToString().Equals(a.l.맞()))
        {
            return obj.ToString();
        }
        if (obj2 != null && !obj2.ToString().Equals(a.l.맞()))
        {
            return obj2.ToString();
        }
        // Neither view gives a usable id. BuildQuery catches this and returns its fallback query.
        throw new Exception();
    }

    internal static string ComputeMd5Hex(string strObj)
    {
        using HashAlgorithm hashAlgorithm = MD5.Create();
        StringBuilder stringBuilder = new StringBuilder();
        byte[] array = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(strObj));
        foreach (byte b in array)
        {
            // Each of the 16 digest bytes is formatted and lowercased, and the parts are joined
            // into one string.
            stringBuilder.Append(b.ToString(a.l.먂()).ToLower());
        }
        return stringBuilder.ToString();
    }

    internal static string BuildQuery(string activationIdentifierToken)
    {
        try
        {
            string text = Convert.ToBase64String(Encoding.ASCII.GetBytes(activationIdentifierToken));
            string ivStr = Convert.ToBase64String(Encoding.ASCII.GetBytes(GetMachineId()));
            // A 32-character hex hash becomes 44 Base64 characters. This part is not URI-escaped,
            // unlike the token and the machine id.
            string aesStr = Convert.ToBase64String(Encoding.ASCII.GetBytes(ComputeMd5Hex(Environment.MachineName ?? a.l.릨())));
            return a.l.맳() + Uri.EscapeUriString(text) + a.l.릧() + Uri.EscapeUriString(ivStr) + a.l.맴() + aesStr;
        }
        catch (Exception)
        {
            // Any failure, such as a missing machine id, gives a fixed fallback query instead of
            // an exception, so callers still send their request.
            return a.l.릈();
        }
    }
}
