/*
 * Describes a Telvatra controller's firmware as bindable properties: version, type, actuator
 * count, board type, park and backtrack positions, active motors and the genuine-check flags. Each
 * setter ignores an equal value and otherwise stores it and raises PropertyChanged with its name.
 * Type, ActuatorsCount, BoardType, GenuineValidated, BackTrackPositions and CanDoGenuineCheck have
 * internal setters, so only code in this assembly fills them. Version, ParkPositions and
 * ActiveMotors can be set from anywhere.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
    public class TelvatraFirmwareData : INotifyPropertyChanged
    {
        /// <summary>
        /// Until they are set, the strings are null, the count is zero and both flags are false.
        /// </summary>
        private string _version;
        private string _type;
        private int _actuatorsCount;
        private string _boardType;
        /// <summary>
        /// Position and motor lists are kept as raw strings; nothing here parses or validates them.
        /// </summary>
        private string _parkPositions;
        private string _activeMotors;
        private bool _genuineValidated;
        private string _backTrackPositions;
        private bool _canDoGenuineCheck;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Version
        {
            get => _version;
            set
            {
                // Ordinal comparison: setting null over null or the same text raises nothing, but
                // a change in letter case does.
                if (string.Equals(_version, value, StringComparison.Ordinal))
                    return;

                _version = value;
                OnPropertyChanged();
            }
        }

        public string Type
        {
            get => _type;
            internal set
            {
                if (string.Equals(_type, value, StringComparison.Ordinal))
                    return;

                _type = value;
                OnPropertyChanged();
            }
        }

        public int ActuatorsCount
        {
            get => _actuatorsCount;
            internal set
            {
                // There is no range check, so zero or negative counts are stored as given.
                if (_actuatorsCount == value)
                    return;

                _actuatorsCount = value;
                OnPropertyChanged();
            }
        }

        public string BoardType
        {
            get => _boardType;
            internal set
            {
                if (string.Equals(_boardType, value, StringComparison.Ordinal))
                    return;

                _boardType = value;
                OnPropertyChanged();
            }
        }

        public string ParkPositions
        {
            get => _parkPositions;
            set
            {
                if (string.Equals(_parkPositions, value, StringComparison.Ordinal))
                    return;

                _parkPositions = value;
                OnPropertyChanged();
            }
        }

        public string ActiveMotors
        {
            get => _activeMotors;
            set
            {
                if (string.Equals(_activeMotors, value, StringComparison.Ordinal))
                    return;

                _activeMotors = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both genuine-check flags start false, so a check that has not run yet reads as not
        /// validated.
        /// </summary>
        public bool GenuineValidated
        {
            get => _genuineValidated;
            internal set
            {
                if (_genuineValidated == value)
                    return;

                _genuineValidated = value;
                OnPropertyChanged();
            }
        }

        public string BackTrackPositions
        {
            get => _backTrackPositions;
            internal set
            {
                if (string.Equals(_backTrackPositions, value, StringComparison.Ordinal))
                    return;

                _backTrackPositions = value;
                OnPropertyChanged();
            }
        }

        public bool CanDoGenuineCheck
        {
            get => _canDoGenuineCheck;
            internal set
            {
                if (_canDoGenuineCheck == value)
                    return;

                _canDoGenuineCheck = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers, the null-conditional call skips raising the event.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
