using System.Security.Principal;

namespace TaltaZa
{
    /// <summary>
    /// Tells whether this process runs with administrator rights.
    /// </summary>
    public static class ElevatedRightsManager
    {
        public static bool IsElevated()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
