/*
 * Base view model for a docked pane, exposing the title, icon, id and the selection, activity and
 * visibility flags that the docking view binds to. Each setter returns early when the value is
 * unchanged, so PropertyChanged fires only on real changes. Setting IsVisible to false also raises
 * Hidden, which the workspace uses to drop the pane from its tool list.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace SimHub.Plugins.ChartingWindow
{
    public class PaneViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region ContentId
        string contentId;

        /// <summary>
        /// ContentId is written to JSON and identifies the pane; ToolViewModel fills it with a new
        /// GUID.
        /// </summary>
        [JsonProperty]
        public string ContentId
        {
            get => contentId;
            set
            {
                if (string.Equals(contentId, value, StringComparison.Ordinal)) {
                    return;
                }

                contentId = value;
                OnPropertyChanged(nameof(ContentId));
            }
        }
        #endregion


        #region IsSelected

        /// <summary>
        /// Panes start selected, active and visible; because IsVisible starts true, Hidden does not
        /// fire until it is set to false.
        /// </summary>
        private bool isSelected = true;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        #endregion


        #region IsActive
        private bool isActive = true;
        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive == value)
                {
                    return;
                }

                isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }


        #endregion


        #region IsVisible

        bool isVisible = true;

        public bool IsVisible
        {
            get => isVisible;
            set {
                if (isVisible == value) {
                    return;
                }

                isVisible = value;
                // Hidden is raised before the IsVisible notification, so the workspace has already
                // removed the pane when bindings see the change.
                OnIsVisibleChanged();
                OnPropertyChanged(nameof(IsVisible));
            }
        }


        public event EventHandler Hidden;

        public void OnIsVisibleChanged() {
            // When called from the setter, only a change to false raises Hidden; becoming visible
            // again raises nothing.
            if (!IsVisible) {
                Hidden?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion


        #region Title

        string title;

        public string Title
        {
            get => title;
            set {
                if (string.Equals(title, value, StringComparison.Ordinal)) {
                    return;
                }

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        #endregion


        #region IconSource
        ImageSource iconSource;

        public ImageSource IconSource
        {
            get => iconSource;
            protected set {
                if (Equals(iconSource, value)) {
                    return;
                }

                iconSource = value;
                OnPropertyChanged(nameof(IconSource));
            }
        }

        #endregion


    }
}
