// Compile-only stand-in for DashboardFileEncryption: the program's encrypted file format is not in the repo and is not rebuilt; reading or writing such a file throws NotSupportedException.
using System;

namespace DashboardExport
{
    internal static class DashboardFileEncryption
    {
        public static void WriteEncryptedFile(string fileName, string content)
        {
            throw new NotSupportedException("The encrypted file format is not available: " + fileName);
        }
    }
}
