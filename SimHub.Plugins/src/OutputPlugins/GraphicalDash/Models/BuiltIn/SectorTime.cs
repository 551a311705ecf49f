/*
 * Abstract base for sector-time components. It holds which sector to show and whether time from
 * earlier sectors is included, and subclasses pass both to GetSectorTime on their sector details.
 * Each setter raises PropertyChanged only when the value really changes.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Base;
using System.ComponentModel;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public abstract class SectorTime : ShortTimeTextBase
    {
        /// <summary>
        /// Defaults are sector 1 with earlier sectors included. The index is not range-checked here
        /// and reaches GetSectorTime as given.
        /// </summary>
        private int sectorIndex = 1;
        private bool includePreviousSectorTime = true;

        [Category("Sector")]
        public int SectorIndex
        {
            get
            {
                return sectorIndex;
            }
            set
            {
                if (sectorIndex == value)
                {
                    return;
                }
                sectorIndex = value;
                NotifyPropertyChanged("SectorIndex");
            }
        }

        [Category("Sector")]
        public bool IncludePreviousSectorTime
        {
            get
            {
                return includePreviousSectorTime;
            }
            set
            {
                if (includePreviousSectorTime == value)
                {
                    return;
                }
                includePreviousSectorTime = value;
                NotifyPropertyChanged("IncludePreviousSectorTime");
            }
        }
    }
}
