/*
 * Adds display state and change notification to CaptureArea. The two colors and the white flag are
 * runtime values kept out of JSON, while AreaKind is saved with the area. Every setter compares
 * before it assigns and raises PropertyChanged, under the calling property's name, only when the
 * value differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Newtonsoft.Json;

namespace Simhub.Plugins.SimuLight.Models
{
    public partial class CaptureArea : INotifyPropertyChanged
    {

        #region CurrentColor

        /// <summary>
        /// Color here is the WPF System.Windows.Media type, not the System.Drawing types used for
        /// ActualPosition in the other part of the class.
        /// </summary>
        [JsonIgnore]
        private Color _currentColor;

        [JsonIgnore]
        public Color CurrentColor
        {
            get { return _currentColor; }
            set
            {
                if (Color.Equals(_currentColor, value)) return;
                _currentColor = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region ProcessedColor

        [JsonIgnore]
	    private Color _processedColor;

	    [JsonIgnore]
	    public Color ProcessedColor
	    {
		    get { return _processedColor; }
		    set
		    {
			    if (Color.Equals(_processedColor, value)) return;
			    _processedColor = value;
			    OnPropertyChanged();
		    }
	    }
        #endregion

        #region UseWhite

        [JsonIgnore]
        private bool _useWhite;

        [JsonIgnore]
        public bool UseWhite
        {
            get { return _useWhite; }
            set
            {
                if (_useWhite == value) return;
                _useWhite = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Kind

        private AreaKind _kind;

        /// <summary>
        /// The field and property names differ (_kind and AreaKind); CallerMemberName still reports
        /// the change as AreaKind.
        /// </summary>
        public AreaKind AreaKind
        {
            get { return _kind; }
            set
            {
                if (_kind == value) return;
                _kind = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region IsMouseOver

        [JsonIgnore]
	    private bool _isMouseOver;

	    public bool IsMouseOver
	    {
		    get { return _isMouseOver; }
		    // Internal setter: only code in this assembly updates the hover state.
		    internal set
		    {
			    if (_isMouseOver == value) return;
			    _isMouseOver = value;
			    OnPropertyChanged();
		    }
	    }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
