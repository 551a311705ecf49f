/*
 * Holds the dashboard editor window's state: a collection of editor models and the model shown as
 * the current tab. The PropertyChanged attribute weaves change notification into the setters so
 * bound views follow updates.
 */
using System.Collections.ObjectModel;
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    [AddINotifyPropertyChangedInterface]
    public class DashboardEditorWindowModel
    {
        private ObservableCollection<EditorModel> _models = new ObservableCollection<EditorModel>();
        private EditorModel _currentTab;

        public ObservableCollection<EditorModel> Models
        {
            get => _models;
            set
            {
                // When Equals reports a match, the setter returns before assigning, so the field
                // keeps its existing instance.
                if (Equals(_models, value))
                {
                    return;
                }

                _models = value;
            }
        }

        public EditorModel CurrentTab
        {
            get => _currentTab;
            set
            {
                if (Equals(_currentTab, value))
                {
                    return;
                }

                _currentTab = value;
            }
        }
    }
}
