/*
 * Pairs a stored session record with the lap wrappers of that session and exposes values derived
 * from them for binding. Setting Session notifies Title, and setting Laps notifies BestLap and
 * AverageLap, since those are computed on each read rather than stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class SessionWrapper : INotifyPropertyChanged
    {
        private GameReaderCommon.SessionRecord session;
        private List<LapWrapper> laps;

        public event PropertyChangedEventHandler PropertyChanged;

        public GameReaderCommon.SessionRecord Session
        {
            get => session;
            set
            {
                if (Equals(session, value)) return;
                session = value;
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Session));
            }
        }

        public List<LapWrapper> Laps
        {
            get => laps;
            set
            {
                if (Equals(laps, value)) return;
                laps = value;
                OnPropertyChanged(nameof(BestLap));
                OnPropertyChanged(nameof(AverageLap));
                OnPropertyChanged(nameof(Laps));
            }
        }



        /// <summary>
        /// An empty Laps list makes Min, and Average below, throw InvalidOperationException, so a
        /// wrapper needs at least one lap before these are read.
        /// </summary>
        public TimeSpan BestLap => Laps.Min(i => i.Lap.LapTime);

        /// <summary>
        /// Averages in seconds and converts back: laps of 90 s and 92 s give 91 s.
        /// </summary>
        public TimeSpan AverageLap => TimeSpan.FromSeconds( Laps.Average(i => i.Lap.LapTime.TotalSeconds));

        public string Title => Session.CarModel + "@" + Session.TrackName;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
