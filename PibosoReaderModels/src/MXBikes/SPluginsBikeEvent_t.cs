/*
 * Fixed-layout rider, bike and track details, filled field by field in declaration order when
 * unmanaged memory is marshaled into this struct.
 */
using System.Runtime.InteropServices;

namespace PibosoReader.Models.MXBikes {
  public struct SPluginsBikeEvent_t {
    /// <summary>
    /// Each ByValArray field is stored inline as exactly SizeConst elements, so these sizes and the
    /// field order together set every later field's offset.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szRiderName;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szBikeID;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szBikeName;
    public int m_iNumberOfGears;
    public int m_iMaxRPM;
    public int m_iLimiter;
    public int m_iShiftRPM;
    public float m_fEngineOptTemperature;
    /// <summary>
    /// Two-element inline array that stays null in a default-constructed struct.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public float[] m_afEngineTemperatureAlarm;
    public float m_fMaxFuel;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public float[] m_afSuspMaxTravel;
    public float m_fSteerLock;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szCategory;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szTrackID;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public char[] m_szTrackName;
    public float m_fTrackLength;
    public int m_iType;
  }
}
