namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    using PropertyChanged;
    using System;
    using System.ComponentModel;

    [DoNotNotify]
    public class TelvatraFirmwareData : INotifyPropertyChanged
    {
        private string _version;
        private string _type;
        private int _actuatorsCount;
        private string _boardType;
        private string _parkPositions;
        private string _activeMotors;
        private bool _genuineValidated;
        private string _backtrackPositions;
        private bool _canDoGenuineCheck;

        public string Version
        {
            get { return this._version; }
            set
            {
                if (string.Equals(this._version, value, StringComparison.Ordinal)) return;
                this._version = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Version"));
            }
        }

        public string Type
        {
            get { return this._type; }
            internal set
            {
                if (string.Equals(this._type, value, StringComparison.Ordinal)) return;
                this._type = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Type"));
            }
        }

        public int ActuatorsCount
        {
            get { return this._actuatorsCount; }
            internal set
            {
                if (_actuatorsCount == value) return;
                this._actuatorsCount = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("ActuatorsCount"));
            }
        }

        public string BoardType
        {
            get { return this._boardType; }
            internal set
            {
                if (string.Equals(this._boardType, value, StringComparison.Ordinal)) return;
                this._boardType = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("BoardType"));
            }
        }

        public string ParkPositions
        {
            get { return this._parkPositions; }
            set
            {
                if (string.Equals(this._parkPositions, value, StringComparison.Ordinal)) return;
                this._parkPositions = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("ParkPositions"));
            }
        }
        public string ActiveMotors
        {
            get { return this._activeMotors; }
            set
            {
                if (string.Equals(this._activeMotors, value, StringComparison.Ordinal)) return;
                this._activeMotors = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("ActiveMotors"));
            }
        }

        public bool GenuineValidated
        {
            get { return this._genuineValidated; }
            internal set
            {
                if (_genuineValidated == value) return;
                this._genuineValidated = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("GenuineValidated"));
            }
        }

        public string BackTrackPositions
        {
            get { return this._backtrackPositions; }
            internal set
            {
                if (string.Equals(this._backtrackPositions, value, StringComparison.Ordinal)) return;
                this._backtrackPositions = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("BackTrackPositions"));
            }
        }

        public bool CanDoGenuineCheck
        {
            get { return this._canDoGenuineCheck; }
            internal set
            {
                if (_canDoGenuineCheck == value) return;
                this._canDoGenuineCheck = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("CanDoGenuineCheck"));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0"), System.Diagnostics.DebuggerNonUserCode]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, eventArgs);
            }
        }

    }
}
