/*
 * Session details, with the setup file name stored inline as a fixed 100-element array at the end.
 */
using System.Runtime.InteropServices;

namespace PibosoReader.Models.MXBikes {
  public struct SPluginsBikeSession_t {
    public int m_iSession;
    public int m_iConditions;
    public float m_fAirTemperature;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szSetupFileName;
  }
}
