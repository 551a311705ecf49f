/*
 * View models for previewing LED matrices: one matrix with a name and an LED collection, and a
 * container holding several matrices. Each setter returns early when the value is unchanged, so
 * PropertyChanged fires only on a real change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI {
	public class MatrixPreviewModel : INotifyPropertyChanged {
		public string MatrixName {
			get => _matrixName;
			set {
				// Ordinal comparison means names differing only in case still count as a change
				// and raise the event.
				if (string.Equals(_matrixName, value, System.StringComparison.Ordinal)) return;

				_matrixName = value;
				OnPropertyChanged(nameof(MatrixName));
			}
		}

		private string _matrixName;

		public ObservableCollection<LedModel> Leds {
			get => _leds;
			set {
				// Assigning the same collection instance does nothing; adding or removing LEDs is
				// reported by the collection itself, not by this event.
				if (Equals(_leds, value)) return;

				_leds = value;
				OnPropertyChanged(nameof(Leds));
			}
		}

		/// <summary>
		/// Starts as an empty collection, so bindings never see null unless a caller assigns null.
		/// </summary>
		private ObservableCollection<LedModel> _leds = new ObservableCollection<LedModel>();

		public bool AllowMultipleMatrixes {
			get => _allowMultipleMatrixes;
			// The setter is internal, so only code in this assembly can switch this flag.
			internal set {
				if (_allowMultipleMatrixes == value) return;

				_allowMultipleMatrixes = value;
				OnPropertyChanged(nameof(AllowMultipleMatrixes));
			}
		}

		private bool _allowMultipleMatrixes = false;

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public class MultipleMatrixPreviewModel : INotifyPropertyChanged {
		public ObservableCollection<MatrixPreviewModel> Matrixes {
			get => _matrixes;
			set {
				if (Equals(_matrixes, value)) return;

				_matrixes = value;
				OnPropertyChanged(nameof(Matrixes));
			}
		}

		private ObservableCollection<MatrixPreviewModel> _matrixes = new ObservableCollection<MatrixPreviewModel>();

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
