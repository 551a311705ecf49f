namespace TaltaZa.Dialogs
{
    /// <summary>
    /// ダイアログの結果。
    /// </summary>
    public enum CDialogResult
    {
        /// <summary>
        /// OK is zero, so a default-initialised result reads as OK.
        /// </summary>
        OK = 0,
        Cancel = 1
    }
}
