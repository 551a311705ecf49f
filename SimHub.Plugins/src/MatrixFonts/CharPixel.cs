/*
 * One pixel of a matrix font character: its on/off state is saved to JSON under "E", while its
 * display color and X/Y position are left out of JSON. Each setter ignores a value equal to the
 * current one and raises PropertyChanged, so bound views refresh only on real changes.
 */
namespace SimHub.Plugins.MatrixFonts
{
	using System.ComponentModel;
	using System.Windows.Media;

	using Newtonsoft.Json;

	public class CharPixel : INotifyPropertyChanged
	{
		private bool _enabled;

		public event PropertyChangedEventHandler PropertyChanged;

		[JsonProperty("E")]
		public bool Enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value)
				{
					return;
				}

				_enabled = value;
				// Color has no setter and is computed from Enabled, so its change notice is raised
				// here; without it, a bound view would keep showing red or dark gray after Enabled
				// flips.
				this.OnPropertyChanged(nameof(this.Color));
				this.OnPropertyChanged(nameof(this.Enabled));
			}   
		}

		[JsonIgnore]
		public Color Color 
		{ 
			get
			{
				if (this.Enabled)
				{
					return Colors.Red;
				}

				return Colors.DarkGray;
			}
		}

		private int _x;

		[JsonIgnore]
		public int X
		{
			get => _x;
			internal set
			{
				if (_x == value)
				{
					return;
				}

				_x = value;
				this.OnPropertyChanged(nameof(this.X));
			}
		}

		private int _y;

		[JsonIgnore]
		public int Y
		{
			get => _y;
			internal set
			{
				if (_y == value)
				{
					return;
				}

				_y = value;
				this.OnPropertyChanged(nameof(this.Y));
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
