/*
 * Holds the view state of the virtual output's window: ten axis values, a role display name for
 * each axis, a pulse flag, a stream of chart points for each axis, a connection flag and the
 * controller that renders the charts. Every setter returns early when the new value equals the old
 * one; otherwise it stores the value and raises PropertyChanged with the property's name, so
 * bindings refresh only on real changes. DummyOutput uses one instance as the bound window state
 * and separate instances as plain snapshots whose values it copies across.
 */
using System;
using System.ComponentModel;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;

namespace SimHub.Plugins.Motion.Outputs.Dummy
{
    public class DummyState : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all ten series; DummyOutput calls RequestRender on it once per UI refresh,
        /// after adding a point to each series.
        /// </summary>
        public AdvancedChartRenderController ChartController { get; } = new AdvancedChartRenderController();

        #region Axis Values
        /// <summary>
        /// Axis values start at 0. Because of the == check on double, NaN never equals itself, so
        /// assigning NaN raises PropertyChanged on every set.
        /// </summary>
        private double _axis1 = 0;
        public double Axis1
        {
            get => _axis1;
            set
            {
                // Setting Axis1 from 0.25 to 0.25 returns here with no event; setting it from 0.25
                // to 0.3 stores the value and notifies.
                if (_axis1 == value) return;
                _axis1 = value;
                OnPropertyChanged(nameof(this.Axis1));
            }
        }
        /// <summary>
        /// Axis2 through Axis10 follow the same pattern; DummyOutput fills them from geometry axis
        /// indices 1 to 9.
        /// </summary>
        private double _axis2 = 0;
        public double Axis2
        {
            get => _axis2;
            set
            {
                if (_axis2 == value) return;
                _axis2 = value;
                OnPropertyChanged(nameof(this.Axis2));
            }
        }
        private double _axis3 = 0;
        public double Axis3
        {
            get => _axis3;
            set
            {
                if (_axis3 == value) return;
                _axis3 = value;
                OnPropertyChanged(nameof(this.Axis3));
            }
        }

        private double _axis4 = 0;
        public double Axis4
        {
            get => _axis4;
            set
            {
                if (_axis4 == value) return;
                _axis4 = value;
                OnPropertyChanged(nameof(this.Axis4));
            }
        }

        private double _axis5 = 0;
        public double Axis5
        {
            get => _axis5;
            set
            {
                if (_axis5 == value) return;
                _axis5 = value;
                OnPropertyChanged(nameof(this.Axis5));
            }
        }
        
        private double _axis6 = 0;
        public double Axis6
        {
            get => _axis6;
            set
            {
                if (_axis6 == value) return;
                _axis6 = value;
                OnPropertyChanged(nameof(this.Axis6));
            }
        }

        private double _axis7 = 0;
        public double Axis7
        {
            get => _axis7;
            set
            {
                if (_axis7 == value) return;
                _axis7 = value;
                OnPropertyChanged(nameof(this.Axis7));
            }
        }

        private double _axis8 = 0;
        public double Axis8
        {
            get => _axis8;
            set
            {
                if (_axis8 == value) return;
                _axis8 = value;
                OnPropertyChanged(nameof(this.Axis8));
            }
        }

        private double _axis9 = 0;
        public double Axis9
        {
            get => _axis9;
            set
            {
                if (_axis9 == value) return;
                _axis9 = value;
                OnPropertyChanged(nameof(this.Axis9));
            }
        }

        /// <summary>
        /// The last axis value; index 9 is the highest that DummyOutput reads, so another axis
        /// would need a new property here and new lines in both UpdateInternal and UpdateUIData.
        /// </summary>
        private double _axis10 = 0;
        public double Axis10
        {
            get => _axis10;
            set
            {
                if (_axis10 == value) return;
                _axis10 = value;
                OnPropertyChanged(nameof(this.Axis10));
            }
        }
        #endregion

        /// <summary>
        /// Role names are compared ordinally, so a difference in letter case counts as a change,
        /// while null equals null, so repeated null or Unassigned assignments raise nothing.
        /// </summary>
        private string _axis1Role;
        /// <summary>
        /// DummyOutput sets this by reflection from the built string Axis1Role, so the property
        /// name must keep that exact pattern.
        /// </summary>
        public string Axis1Role
        {
            get => _axis1Role;
            set
            {
                if (string.Equals(_axis1Role,value, StringComparison.Ordinal)) return;
                _axis1Role = value;
                OnPropertyChanged(nameof(this.Axis1Role));
            }
        }
        
        /// <summary>
        /// Null until DummyOutput's first UI refresh, and null again whenever the assigned role has
        /// no matching display name.
        /// </summary>
        private string _axis2Role;
        public string Axis2Role
        {
            get => _axis2Role;
            set
            {
                if (string.Equals(_axis2Role, value, StringComparison.Ordinal)) return;
                _axis2Role = value;
                OnPropertyChanged(nameof(this.Axis2Role));
            }
        }
        
        private string _axis3Role;
        public string Axis3Role
        {
            get => _axis3Role;
            set
            {
                if (string.Equals(_axis3Role,value,StringComparison.Ordinal)) return;
                _axis3Role = value;
                OnPropertyChanged(nameof(this.Axis3Role));
            }
        } 

        
        private string _axis4Role;
        public string Axis4Role
        {
            get => _axis4Role;
            set
            {
                if (string.Equals(_axis4Role,value, StringComparison.Ordinal)) return;
                _axis4Role = value;
                OnPropertyChanged(nameof(this.Axis4Role));
            }
        } 

        private string _axis5Role;
        public string Axis5Role
        {
            get => _axis5Role;
            set
            {
                if (string.Equals(_axis5Role,value, StringComparison.Ordinal)) return;
                _axis5Role = value;
                OnPropertyChanged(nameof(this.Axis5Role));
            }
        }

        private string _axis6Role;
        public string Axis6Role
        {
            get => _axis6Role;
            set
            {
                if (string.Equals(_axis6Role, value, StringComparison.Ordinal)) return;
                _axis6Role = value;
                OnPropertyChanged(nameof(this.Axis6Role));
            }
        }
        
        private string _axis7Role;
        public string Axis7Role
        {
            get => _axis7Role;
            set
            {
                if (string.Equals(_axis7Role, value, StringComparison.Ordinal)) return;
                _axis7Role = value;
                OnPropertyChanged(nameof(this.Axis7Role));
            }
        }
        
        private string _axis8Role;
        public string Axis8Role
        {
            get => _axis8Role;
            set
            {
                if (string.Equals(_axis8Role, value, StringComparison.Ordinal)) return;
                _axis8Role = value;
                OnPropertyChanged(nameof(this.Axis8Role));
            }
        }
        
        private string _axis9Role;
        public string Axis9Role
        {
            get => _axis9Role;
            set
            {
                if (string.Equals(_axis9Role, value, StringComparison.Ordinal)) return;
                _axis9Role = value;
                OnPropertyChanged(nameof(this.Axis9Role));
            }
        }
        
        private string _axis10Role;
        /// <summary>
        /// The highest role property reached by the reflection loop, which runs over axes 0 to 9.
        /// </summary>
        public string Axis10Role
        {
            get => _axis10Role;
            set
            {
                if (string.Equals(_axis10Role, value, StringComparison.Ordinal)) return;
                _axis10Role = value;
                OnPropertyChanged(nameof(this.Axis10Role));
            }
        }

        /// <summary>
        /// DummyOutput flips this once per update, so a change signals fresh data. Each refresh
        /// copies only the latest snapshot, so an even number of updates between two refreshes
        /// leaves the value unchanged and raises nothing.
        /// </summary>
        private bool _comPulse = false;
        public bool ComPulse
        {
            get => _comPulse;
            set
            {
                if (_comPulse == value) return;
                _comPulse = value;
                OnPropertyChanged(nameof(this.ComPulse));
            }
        }
        
        #region Chart Data

        /// <summary>
        /// Each series is created once along with the instance; DummyOutput never replaces a series
        /// and only adds points, so a new DummyState starts with new series.
        /// </summary>
        private SimpleStreamChartPointsCollection _axis1ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 1"
        };
        /// <summary>
        /// Replacing the collection raises PropertyChanged so a bound chart can switch to the new
        /// one; assigning the same reference does nothing.
        /// </summary>
        public SimpleStreamChartPointsCollection Axis1ChartPoints
        {
            get => _axis1ChartPoints;
            set
            {
                if (Equals(_axis1ChartPoints, value)) return;
                _axis1ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis1ChartPoints));
            }
        }

        private SimpleStreamChartPointsCollection _axis2ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 2"
        };
        public SimpleStreamChartPointsCollection Axis2ChartPoints
        {
            get => _axis2ChartPoints;
            set
            {
                if (Equals(_axis2ChartPoints, value)) return;
                _axis2ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis2ChartPoints));
            }
        }

        private SimpleStreamChartPointsCollection _axis3ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 3"
        };
        public SimpleStreamChartPointsCollection Axis3ChartPoints
        {
            get => _axis3ChartPoints;
            set
            {
                if (Equals(_axis3ChartPoints, value)) return;
                _axis3ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis3ChartPoints));
            }
        }

        private SimpleStreamChartPointsCollection _axis4ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 4"

        };
        public SimpleStreamChartPointsCollection Axis4ChartPoints
        {
            get => _axis4ChartPoints;
            set
            {
                if (Equals(_axis4ChartPoints, value)) return;
                _axis4ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis4ChartPoints));
            }
        }

        private SimpleStreamChartPointsCollection _axis5ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 5"
        };
        public SimpleStreamChartPointsCollection Axis5ChartPoints
        {
            get => _axis5ChartPoints;
            set
            {
                if (Equals(_axis5ChartPoints, value)) return;
                _axis5ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis5ChartPoints));
            }
        }
        private SimpleStreamChartPointsCollection _axis6ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 6"
        };
        public SimpleStreamChartPointsCollection Axis6ChartPoints
        {
            get => _axis6ChartPoints;
            set
            {
                if (Equals(_axis6ChartPoints, value)) return;
                _axis6ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis6ChartPoints));
            }
        }

        private SimpleStreamChartPointsCollection _axis7ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 7"
        };
        public SimpleStreamChartPointsCollection Axis7ChartPoints
        {
            get => _axis7ChartPoints;
            set
            {
                if (Equals(_axis7ChartPoints, value)) return;
                _axis7ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis7ChartPoints));
            }
        }

        private SimpleStreamChartPointsCollection _axis8ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 8"
        };
        public SimpleStreamChartPointsCollection Axis8ChartPoints
        {
            get => _axis8ChartPoints;
            set
            {
                if (Equals(_axis8ChartPoints, value)) return;
                _axis8ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis8ChartPoints));
            }
        }

        private SimpleStreamChartPointsCollection _axis9ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 9"
        };
        public SimpleStreamChartPointsCollection Axis9ChartPoints
        {
            get => _axis9ChartPoints;
            set
            {
                if (Equals(_axis9ChartPoints, value)) return;
                _axis9ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis9ChartPoints));
            }
        }


        /// <summary>
        /// Ten series in all, each paired one to one with Axis1 to Axis10 by DummyOutput's
        /// UpdateUIData.
        /// </summary>
        private SimpleStreamChartPointsCollection _axis10ChartPoints = new SimpleStreamChartPointsCollection()
        {
            Name = "Axis 10"
        };
        public SimpleStreamChartPointsCollection Axis10ChartPoints
        {
            get => _axis10ChartPoints;
            set
            {
                if (Equals(_axis10ChartPoints, value)) return;
                _axis10ChartPoints = value;
                OnPropertyChanged(nameof(this.Axis10ChartPoints));
            }
        }
        #endregion


        /// <summary>
        /// False until a DummyOutput UI refresh sees ConnectionState Connected.
        /// </summary>
        private bool _isConnected = false;
        public bool IsConnected
        {
            get => _isConnected;
            // The internal setter lets only code in this assembly, such as DummyOutput, change the
            // flag, while bindings can still read it.
            internal set
            {
                // DummyOutput assigns this on every UI refresh, but notification happens only when
                // the connection status actually flips.
                if (_isConnected == value) return;
                _isConnected = value;
                OnPropertyChanged(nameof(this.IsConnected));
            }
        }

        /// <summary>
        /// Raised for every property above through OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event on the calling thread; with no subscriber, the null-conditional call
        /// does nothing. Callers pass nameof, so renaming a property keeps the event name correct.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
