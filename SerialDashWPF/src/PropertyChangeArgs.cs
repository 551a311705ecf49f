/*
 * LetterModel and LCDPreview2Model pass these shared instances to their PropertyChanged events, so
 * every notification reuses one object per property name.
 */
using System.ComponentModel;

namespace SerialDashWPF
{
    /// <summary>
    /// Cached event arguments for property change notifications.
    /// </summary>
    internal static class PropertyChangeArgs
    {
        internal static readonly PropertyChangedEventArgs BaseSize = new PropertyChangedEventArgs("BaseSize");

        /// <summary>
        /// LCDPreview2Model raises this only when Items is set to a list that is not equal to the
        /// current one.
        /// </summary>
        internal static readonly PropertyChangedEventArgs Items = new PropertyChangedEventArgs("Items");

        /// <summary>
        /// SegmentWidth is computed from BaseSize and stores no value of its own, so LetterModel
        /// raises this whenever BaseSize changes.
        /// </summary>
        internal static readonly PropertyChangedEventArgs SegmentWidth = new PropertyChangedEventArgs("SegmentWidth");
    }
}
