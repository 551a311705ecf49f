/*
 * View model for the lap history: it holds the 50 most recent sessions, each wrapped with its
 * laps, and keeps that list in step with DBManager. The constructor loads the list once and then
 * subscribes to DBManager's events. A new session is inserted at the top through the UI
 * dispatcher, a new lap reloads the laps and record of its matching session, and a discard or
 * delete rebuilds the whole list. SessionDetails holds the session shown in detail, and
 * IsShowingDetails follows it.
 */
using GameReaderCommon;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    public class HistoryModel : INotifyPropertyChanged
    {
        public DBManager DBmanager;

        private ObservableCollection<SessionWrapper> sessions;
        private SessionWrapper sessionDetails;

        public event PropertyChangedEventHandler PropertyChanged;

        public HistoryModel(DBManager dBmanager)
        {
            DBmanager = dBmanager;
            // Loads before subscribing, so the initial list exists before any handler can reach
            // Sessions.
            RefreshSessions();
            DBmanager.NewLapRecorded += DBmanager_NewLapRecorded;
            DBmanager.NewSessionRecorded += DBmanager_NewSessionRecorded;
            DBmanager.DataDeleted += DBmanager_DataDeleted;
        }

        private void DBmanager_DataDeleted(object sender, System.EventArgs e)
        {
            RefreshSessions();
        }

        private void DBmanager_NewSessionRecorded(object sender, SessionRecord e)
        {
            // Queued on the UI dispatcher, so the laps are read when it runs; the lap that created
            // the session is already stored by then, because SaveDataRecord inserts it before
            // raising the event.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {

                var laps = DBmanager.GetLaps(e.SessionId).ToList();

                // Index 0 keeps the newest-first order that GetLastSessions produces.
                Sessions.Insert(0, new SessionWrapper()
                {
                    Session = e,
                    Laps = laps.Select(i => new LapWrapper(laps, i)).ToList()
                });

            });
        }

        private void DBmanager_NewLapRecorded(object sender, DataRecordBase e)
        {
            // Runs on whichever thread raised NewLapRecorded, not through the dispatcher.
            RefreshLaps(e);
        }

        internal void DeleteSession(SessionWrapper session)
        {
            DBmanager.DeleteSession(session.Session.SessionId);
            RefreshSessions();
        }

        /// <summary>
        /// Reloads the laps and the record of the session this lap belongs to, sharing one database
        /// scope for both reads; the record is re-read so TotalLaps and IsReplay reflect the save.
        /// If that session is not in Sessions, nothing changes.
        /// </summary>
        void RefreshLaps(DataRecordBase e)
        {
            PluginManager.Instance.WithGameDatabase((gameStore) =>
            {
                foreach (var item in Sessions)
                {
                    if (e.SessionId == item.Session.SessionId)
                    {
                        var laps = DBmanager.GetLaps(item.Session.SessionId, gameStore).ToList();
                        item.Laps = laps.Select(i => new LapWrapper(laps, i)).ToList();

                        item.Session = DBmanager.GetSession(item.Session.SessionId, gameStore);

                        break;
                    }
                }

            });
        }

        void RefreshSessions()
        {
            PluginManager.Instance.WithGameDatabase((gameStore) =>
            {
                // Replaces the collection instead of editing it, so the Sessions setter raises
                // PropertyChanged and bindings pick up the new list.
                Sessions = new ObservableCollection<SessionWrapper>(DBmanager.GetLastSessions(50, gameStore).Select(i =>
                {
                    // Each LapWrapper receives the session's full lap list along with its own lap.
                    var laps = DBmanager.GetLaps(i.SessionId, gameStore).ToList();

                    return new SessionWrapper()
                    {
                        Session = i,
                        Laps = laps.Select(j => new LapWrapper(laps, j)).ToList()
                    };

                }));
            });
        }

        public ObservableCollection<SessionWrapper> Sessions
        {
             get => sessions;
            set
            {
                if (Equals(sessions, value)) return;
                sessions = value;
                OnPropertyChanged(nameof(Sessions));
            }
        }

        public SessionWrapper SessionDetails
        {
            get => sessionDetails;
            set
            {
                if (Equals(sessionDetails, value)) return;
                sessionDetails = value;
                // IsShowingDetails is derived from SessionDetails, so it is notified whenever
                // SessionDetails changes.
                OnPropertyChanged(nameof(IsShowingDetails));
                OnPropertyChanged(nameof(SessionDetails));
            }
        }

        public bool IsShowingDetails => SessionDetails != null;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
