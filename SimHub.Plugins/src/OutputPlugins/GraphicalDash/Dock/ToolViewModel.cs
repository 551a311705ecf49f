using System;
using SimHub.Plugins.ChartingWindow;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Dock
{
	/// <summary>
	/// Base class for all ViewModel classes requiring to be bound to a <see cref="LayoutAnchorable"/> instance.
	/// This is a filtered entity relative to <see cref="PaneViewModel"/> that represents anchorables only.
	/// </summary>
	class ToolViewModel
        : PaneViewModel
	{
		#region Name

		string _name = null;
		public string Name
		{
			get { return _name; }
			// Set only from the constructor; an ordinal comparison skips notification when the
			// value is unchanged.
			private set 
			{
				if (string.Equals(_name, value, StringComparison.Ordinal))
					return;

				_name = value;
				OnPropertyChanged("Name");
			}
		}

		#endregion

        #region IsVisible

        bool _isVisible = false;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        #endregion

        public ToolViewModel(string name)
		{
			Name = name;

			// Title and ContentId both take the name, so two tools with the same name would share
			// a docking identity.
			Title = name;
			ContentId = name;
		}

        public void Show()
        {
            IsVisible = true;
            // Visibility is set before activation, so a hidden pane is shown and then brought
            // forward.
            IsActive = true;
        }

    }
}
