/*
 * Resolves the current user's Saved Games folder through the shell known-folder API. If the call
 * fails, throws, or returns a blank path, it falls back to a "Saved Games" directory under the
 * user profile.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TaltaZa.Shell
{
    /// <summary>
    /// the known folder locations for the Windows Shell.
    /// </summary>
    public static class KnownFolders
    {
        private static readonly Guid FOLDERID_SavedGames = new Guid("4C5C32FF-BB9D-43b0-B5B4-2D72E54EAAA4");

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = true)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        public static string GetSavedGamesPath()
        {
            try
            {
                int hr = SHGetKnownFolderPath(FOLDERID_SavedGames, 0, IntPtr.Zero, out IntPtr pPath);
                if (hr == 0 && pPath != IntPtr.Zero)
                {
                    string path = Marshal.PtrToStringUni(pPath);
                    // The shell allocates the string with the COM task allocator, so it is freed
                    // right after copying, even when the copy is blank.
                    Marshal.FreeCoTaskMem(pPath);
                    if (!string.IsNullOrWhiteSpace(path))
                        return path;
                }
            }
            catch
            {
                // fall through to fallback
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Saved Games");
        }
    }
}
