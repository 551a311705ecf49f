namespace SerialDash
{
    /// <summary>
    /// Notification of a successful data sent
    /// </summary>
    /// <param name="source">Source controller</param>
    public delegate void DataSentDelegate(SerialDashController source);
}
