namespace SerialDashWPF
{
    /// <summary>
    /// Represents a sample model for the LCD preview.
    /// </summary>
    public class LCDPreview2ModelSample : LCDPreview2Model
    {
        /// <summary>
        /// The text has no line breaks, so it fills the rows 20 characters at a time, and anything
        /// past 80 is dropped.
        /// </summary>
        public LCDPreview2ModelSample() : base("zaeAAFDS   FDGDF     fggererDFDFHTEFSDbv   SEDRFERG    DSFREGTDF fsdFSTrgfdGSDFSDRRFs         SDGDRGd             ")
        {
        }
    }
}
