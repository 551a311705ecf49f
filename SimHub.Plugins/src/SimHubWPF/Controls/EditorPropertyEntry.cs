/*
 * Represents one editor property entry: plugin and name, preview text, flags, a tag and a
 * value-supplying delegate. It raises PropertyChanged only when a value actually changes, because
 * every setter returns early on equality. Key is not stored. It joins PluginName and Name with a
 * dot, and setting it splits back into them, so a change to either part also announces Key.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
namespace SimHubWPF.Controls
{
	public class EditorPropertyEntry : INotifyPropertyChanged
	{
		/// <summary>
		/// Uses the alias when one is set. Only a null alias, not an empty one, falls back to the
		/// full Key, such as "Plugin.Speed".
		/// </summary>
		public string GetPropertyName()
		{
			return ShortAlias??Key;
		}
		private string _Name;
		private string _PluginName;
		private string _Preview;
		private bool _NotSupportedInCurrentGame;
		private bool _Computed;
		private string _ShortAlias;
		private object _Tag;
		private Func<object> _ValueProvider;
        public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public string Key
		{
			get
			{
				// Null parts concatenate as empty, so a blank entry reads ".".
				return PluginName + "." + this.Name;
			}
			set
			{
				if (string.Equals(Key, value, StringComparison.Ordinal))
				{
					return;
				}
				// Splits at the first dot, so "A.B.C" gives PluginName "A" and Name "B.C". The
				// value must contain a dot, or Substring throws on the -1 index.
				this.PluginName = value.Substring(0, value.IndexOf('.'));
				this.Name = value.Substring(value.IndexOf('.') + 1);
				// Each part setter has already announced Key if that part changed, so this is an
				// extra notification.
				OnPropertyChanged(nameof(Key));
			}
		}

		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				if (string.Equals(_Name, value, StringComparison.Ordinal))
				{
					return;
				}
				_Name = value;
				// Key is computed from Name, so bindings to Key must be told as well.
				OnPropertyChanged(nameof(Key));
				OnPropertyChanged(nameof(Name));
			}
		}

		public string PluginName
		{
			get
			{
				return _PluginName;
			}
			set
			{
				if (string.Equals(_PluginName, value, StringComparison.Ordinal))
				{
					return;
				}
				_PluginName = value;
				OnPropertyChanged(nameof(Key));
				OnPropertyChanged(nameof(PluginName));
			}
		}

		public string Preview
		{
			get
			{
				return _Preview;
			}
			set
			{
				if (string.Equals(_Preview, value, StringComparison.Ordinal))
				{
					return;
				}
				_Preview = value;
				OnPropertyChanged(nameof(Preview));
			}
		}

		public bool NotSupportedInCurrentGame
		{
			get
			{
				return _NotSupportedInCurrentGame;
			}
			set
			{
				if (_NotSupportedInCurrentGame == value)
				{
					return;
				}
				_NotSupportedInCurrentGame = value;
				OnPropertyChanged(nameof(NotSupportedInCurrentGame));
			}
		}

		public bool Computed
		{
			get
			{
				return _Computed;
			}
			set
			{
				if (_Computed == value)
				{
					return;
				}
				_Computed = value;
				OnPropertyChanged(nameof(Computed));
			}
		}

		public string ShortAlias
		{
			get
			{
				return _ShortAlias;
			}
			set
			{
				if (string.Equals(_ShortAlias, value, StringComparison.Ordinal))
				{
					return;
				}
				_ShortAlias = value;
				OnPropertyChanged(nameof(ShortAlias));
			}
		}

		public object Tag
		{
			get
			{
				return _Tag;
			}
			set
			{
				// Uses the tag's own Equals, so an equal but distinct object is not stored and
				// raises no event.
				if (object.Equals(_Tag, value))
				{
					return;
				}
				_Tag = value;
				OnPropertyChanged(nameof(Tag));
			}
		}

		public Func<object> ValueProvider
		{
			get
			{
				return _ValueProvider;
			}
			set
			{
				// Delegates compare by method and target, so a new delegate to the same method on
				// the same object counts as unchanged.
				if (object.Equals(_ValueProvider, value))
				{
					return;
				}
				_ValueProvider = value;
				OnPropertyChanged(nameof(ValueProvider));
			}
		}
	}
}
