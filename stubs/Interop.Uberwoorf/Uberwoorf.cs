// Stand-in for the COM interop of the Jetseat (GameTrix) seat driver, holding only what 036's ShakeIt
// GameTrix output calls. The driver is a device's COM server; it is not installed here, so creating the
// seat fails the way an unregistered COM class does (COMException), which the output handles.
using System.Runtime.InteropServices;

public interface IUberwoorf
{
    void uwOpen(out int result);
    void uwClose();
    void uwCreateEffect(out int effectRow);
    void uwSetSimpleVibration(int effectRow, int zone, int start, int duration, byte amplitude, out int vibrationRow);
    void uwUpdateSimpleVibration(int effectRow, int vibrationRow, int zone, int start, int duration, byte amplitude);
    void uwStartEffect(int effectRow, int loops);
}

public class Uberwoorf : IUberwoorf
{
    /// <summary>
    /// REGDB_E_CLASSNOTREG: the seat driver's COM class is not registered on this machine.
    /// </summary>
    public Uberwoorf()
    {
        throw new COMException("Class not registered", unchecked((int)0x80040154));
    }

    public void uwOpen(out int result) { result = 1; }
    public void uwClose() { }
    public void uwCreateEffect(out int effectRow) { effectRow = 0; }
    public void uwSetSimpleVibration(int effectRow, int zone, int start, int duration, byte amplitude, out int vibrationRow) { vibrationRow = 0; }
    public void uwUpdateSimpleVibration(int effectRow, int vibrationRow, int zone, int start, int duration, byte amplitude) { }
    public void uwStartEffect(int effectRow, int loops) { }
}
