// Compile-only stand-in for EncryptedFileReader: the program's encrypted file format is not in the repo and is not rebuilt; reading or writing such a file throws NotSupportedException.
using System;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    internal static class EncryptedFileReader
    {
        public static string ReadEncryptedFile(string fileName)
        {
            throw new NotSupportedException("The encrypted file format is not available: " + fileName);
        }
    }
}
