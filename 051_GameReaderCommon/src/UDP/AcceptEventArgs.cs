namespace GameReaderCommon.UDP
{
    /// <summary>
    /// Lets a handler of a reader's OnAcceptBytes drop a datagram before it is converted.
    /// </summary>
    public class AcceptEventArgs
    {
        public bool Accept { get; set; } = true;
    }

    public delegate void AcceptBytesEventHandler(object sender, byte[] data, AcceptEventArgs e);
}
