// Compile-only stand-in for EncryptionHelper: the program's encrypted file format is not in the repo and is not rebuilt; reading or writing such a file throws NotSupportedException.
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    internal static class EncryptionHelper
    {
        public static void WriteEncryptedFile(string fileName, string content)
        {
            throw new NotSupportedException("The encrypted file format is not available: " + fileName);
        }
    }
}
