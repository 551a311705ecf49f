/*
 * Holds the display options shared by dash windows and raises PropertyChanged when one of them
 * takes a new value, so bound views refresh. Every setter compares the incoming value with the
 * stored one first and returns early when they are equal, so assigning the same value again raises
 * no event.
 */
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class GlobalDashWindowSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at 120, and the on-screen controls flag starts true; the other fields keep their
        /// type defaults (false, zero, and the enum's zero value).
        /// </summary>
        private double _controlsBaseScale = 120;
        private bool _showOnScreenControls = true;
        private bool _showInTaskBarWhenFullScreen;
        private RenderMode _defaultRenderMode;
        private int _refreshSpeed_HTMLRenderer;
        private int _refreshSpeed_wpfRenderer;

        public event PropertyChangedEventHandler PropertyChanged;

        public double ControlsBaseScale
        {
            get => _controlsBaseScale;
            set
            {
                // This is an exact double comparison, so even a tiny difference such as 120.0001
                // counts as a change and raises the event.
                if (_controlsBaseScale == value)
                    return;
                _controlsBaseScale = value;
                OnPropertyChanged(nameof(ControlsBaseScale));
            }
        }

        public bool ShowOnScreenControls
        {
            get => _showOnScreenControls;
            set
            {
                if (_showOnScreenControls == value)
                    return;
                _showOnScreenControls = value;
                OnPropertyChanged(nameof(ShowOnScreenControls));
            }
        }

        public bool ShowInTaskBarWhenFullScreen
        {
            get => _showInTaskBarWhenFullScreen;
            set
            {
                if (_showInTaskBarWhenFullScreen == value)
                    return;
                _showInTaskBarWhenFullScreen = value;
                OnPropertyChanged(nameof(ShowInTaskBarWhenFullScreen));
            }
        }

        public RenderMode DefaultRenderMode
        {
            get => _defaultRenderMode;
            set
            {
                if (_defaultRenderMode == value)
                    return;
                _defaultRenderMode = value;
                OnPropertyChanged(nameof(DefaultRenderMode));
            }
        }

        /// <summary>
        /// No range is enforced here: zero or negative values are stored and announced like any
        /// other value.
        /// </summary>
        public int RefreshSpeed_HTMLRenderer
        {
            get { return _refreshSpeed_HTMLRenderer; }
            set
            {
                if (_refreshSpeed_HTMLRenderer == value)
                    return;
                _refreshSpeed_HTMLRenderer = value;
                OnPropertyChanged(nameof(RefreshSpeed_HTMLRenderer));
            }
        }

        public int RefreshSpeed_WPFRenderer
        {
            get { return _refreshSpeed_wpfRenderer; }
            set
            {
                if (_refreshSpeed_wpfRenderer == value)
                    return;
                _refreshSpeed_wpfRenderer = value;
                OnPropertyChanged(nameof(RefreshSpeed_WPFRenderer));
            }
        }

        /// <summary>
        /// Each setter passes its own name through nameof, so a renamed property keeps a matching
        /// event argument; when there is no subscriber, the null-conditional skips the call.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
