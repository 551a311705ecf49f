/*
 * Carries the single Monitor snapshot that a connect, disconnect or change event refers to.
 */
using System;

namespace TaltaZa.MonitorExtendedInfos
{
    public class MonitorChangedEventArgs : EventArgs
    {
        internal MonitorChangedEventArgs(Monitor affected)
        {
            Affected = affected;
        }

        public Monitor Affected { get; }
    }
}
