/*
 * Four integers describing a lap, laid out in declaration order.
 */
namespace PibosoReader.Models.MXBikes {
  public struct SPluginsBikeLap_t {
    public int m_iLapNum;
    public int m_iInvalid;
    public int m_iLapTime;
    public int m_iBest;
  }
}
