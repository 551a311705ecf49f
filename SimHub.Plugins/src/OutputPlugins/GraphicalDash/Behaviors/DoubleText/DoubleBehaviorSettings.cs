/*
 * Holds the per-control options for numeric text: the decimal count, whether to append the unit,
 * and whether to force a sign. Each setter stores a new value only when it differs, then raises
 * PropertyChanged so the bound editor refreshes. HasUnit and AllowDecimals are not stored; they
 * are read from the linked behavior, so LinkedBehavior must be set before either is read. Both,
 * and the link itself, are excluded from JSON.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.DoubleText {
    public class DoubleBehaviorSettings : INotifyPropertyChanged, ISettingsBase {
        private int decimals;
        private bool appendUnit;
        private bool alwaysAddSign;
        private DashControlBehaviorBase linkedBehavior;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Decimals {
            get => decimals;
            set {
                if (decimals == value) return;
                decimals = value;
                OnPropertyChanged(nameof(Decimals));
            }
        }

        public bool AppendUnit {
            get => appendUnit;
            set {
                if (appendUnit == value) return;
                appendUnit = value;
                OnPropertyChanged(nameof(AppendUnit));
            }
        }

        public bool AlwaysAddSign {
            get => alwaysAddSign;
            set {
                if (alwaysAddSign == value) return;
                alwaysAddSign = value;
                OnPropertyChanged(nameof(AlwaysAddSign));
            }
        }


        [JsonIgnore]
        public bool HasUnit => (LinkedBehavior as DoubleBehavior).HasUnit();

        [JsonIgnore]
        public bool AllowDecimals => (LinkedBehavior as DoubleBehavior).AllowDecimals();

        [JsonIgnore]
        public DashControlBehaviorBase LinkedBehavior {
            get => linkedBehavior;
            set {
                // Setting the same behavior again raises nothing. A new link also notifies HasUnit
                // and AllowDecimals, because their values come from it.
                if (Equals(linkedBehavior, value)) return;
                linkedBehavior = value;
                OnPropertyChanged(nameof(HasUnit));
                OnPropertyChanged(nameof(AllowDecimals));
                OnPropertyChanged(nameof(LinkedBehavior));
            }
        }

        protected void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
