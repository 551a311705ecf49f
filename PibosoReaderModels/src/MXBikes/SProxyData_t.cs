/*
 * Groups version, state and the nested event, session, lap, split and data blocks in one
 * sequential layout, so each nested block's size shifts later offsets.
 */
namespace PibosoReader.Models.MXBikes {
  public struct SProxyData_t {
    public int m_iVersion;
    public int m_iState;
    public SPluginsBikeEvent_t m_sEvent;
    public SPluginsBikeSession_t m_sSession;
    public SPluginsBikeLap_t m_sLap;
    public int m_iSplit;
    public SPluginsBikeSplit_t m_sSplit;
    public SPluginsBikeData_t m_sData;
    public float m_fTime;
    public float m_fPos;
    public float m_fCurLapTime;
  }
}
