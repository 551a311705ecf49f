/*
 * Bindable state for a profiles screen: the profile groups, a collection view and the profile
 * settings. Each setter returns early when the new value equals the old one and otherwise raises
 * PropertyChanged, so bindings update only when a whole object is replaced. Changes inside Groups
 * are reported by the ObservableCollection itself.
 */
namespace SimHub.Plugins.ProfilesCommon
{
	using System.Collections.ObjectModel;
	using System.ComponentModel;

	public class ProfilesManagerModel<TProfile, TSettings> : INotifyPropertyChanged
		where TProfile : class, IProfile, IProfile<TProfile, TSettings>, new()
		where TSettings : class, IProfileSettings<TProfile>
	{
		/// <summary>
		/// Starts as an empty collection, so Groups is not null before it is first assigned.
		/// </summary>
		private ObservableCollection<ProfileGroup<TProfile, TSettings>> _groups = new ObservableCollection<ProfileGroup<TProfile, TSettings>>();

		public event PropertyChangedEventHandler PropertyChanged;

		public ObservableCollection<ProfileGroup<TProfile, TSettings>> Groups 
		{ 
			get => _groups;
			set
			{
				// The static object.Equals handles null on either side, so assigning the current
				// instance, or null when already null, raises no event.
				if (Equals(_groups, value))
				{
					return;
				}

				_groups = value;
				this.OnPropertyChanged(nameof(this.Groups));
			}   
		}

		public ICollectionView View
		{
			get => _view;
			// The internal setter lets only code in this assembly replace the view.
			internal set
			{
				if (Equals(_view, value))
				{
					return;
				}

				_view = value;
				this.OnPropertyChanged(nameof(this.View));
			}
		}

		private ICollectionView _view;

		public IProfileSettings<TProfile> Settings 
		{
			get => _settings;
			set
			{
				if (Equals(_settings, value))
				{
					return;
				}

				_settings = value;
				this.OnPropertyChanged(nameof(this.Settings));
			}
		}

		private IProfileSettings<TProfile> _settings;

		protected void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
