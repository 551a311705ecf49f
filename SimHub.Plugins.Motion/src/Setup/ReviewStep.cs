/*
 * A bindable item for one review step, holding a name, active and done flags, a lazily built
 * control and a kind. Each setter returns early on an equal value, so PropertyChanged fires only
 * on a real change.
 */
using SimHub.Plugins.Motion.Setup.Review;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Setup {
	public class ReviewStep : INotifyPropertyChanged {

		private string stepName;
		public string StepName {
			get => stepName;
			set {
				// Ordinal comparison, so names that differ only in case still count as a change.
				if (string.Equals(stepName, value, StringComparison.Ordinal)) {
					return;
				}
				stepName = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(StepName)));
			}
		}
		/// <summary>
		/// The control is built on the first read of Control. ControlSource must be assigned before
		/// that read.
		/// </summary>
		public Lazy<Control> ControlSource;
		public Control Control => ControlSource.Value;

		private bool isActive;
		public bool IsActive {
			get => isActive;
			set {
				if (isActive == value) {
					return;
				}
				isActive = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsActive)));
			}
		}

		private bool isDone;
		public bool IsDone {
			get => isDone;
			set {
				if (isDone == value) {
					return;
				}
				isDone = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDone)));
			}
		}

		/// <summary>
		/// Any kind other than the two named ones falls to the last branch.
		/// </summary>
		public string Prefix => ReviewAggegatorKind switch {
			ReviewAggegatorKind.Controller => "Controller",
			ReviewAggegatorKind.GeometrySecondary => "Secondary geometry",
			_ => " Geometry",
		};

		private ReviewAggegatorKind reviewAggegatorKind;
		public ReviewAggegatorKind ReviewAggegatorKind {
			get => reviewAggegatorKind;
			set {
				if (reviewAggegatorKind == value) {
					return;
				}
				reviewAggegatorKind = value;
				// Prefix is derived from the kind, so its change is announced as well.
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Prefix)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReviewAggegatorKind)));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) {
			PropertyChanged?.Invoke(this, eventArgs);
		}
	}
}
