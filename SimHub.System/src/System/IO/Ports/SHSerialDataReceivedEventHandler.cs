/*
 * Handler signatures for the DataReceived and ErrorReceived events of ISerialPort.
 */
namespace System.IO.Ports
{
    public delegate void SHSerialDataReceivedEventHandler(object sender, SHSerialDataReceivedEventArgs e);

    public delegate void SHSerialErrorReceivedEventHandler(object sender, SHSerialErrorReceivedEventArgs e);
}
