/*
 * Three integers describing a split, laid out in declaration order.
 */
namespace PibosoReader.Models.MXBikes {
  public struct SPluginsBikeSplit_t {
    public int m_iSplit;
    public int m_iSplitTime;
    public int m_iBestDiff;
  }
}
