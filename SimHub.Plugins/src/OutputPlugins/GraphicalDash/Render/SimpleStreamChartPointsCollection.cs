/*
 * Keeps a rolling window of chart samples and tells listeners when it changes. AddPoint queues a
 * value, trims the oldest points, raises CollectionChanged and then updates Last; DataShifted
 * fires once per point dropped from the front. Property setters skip equal values, so
 * PropertyChanged fires only on real changes. Changing MaxPoints or Visible also raises
 * CollectionChanged so a chart redraws at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using TaltaZa.Extensions;
using TaltaZa.Queues;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    public class SimpleStreamChartPointsCollection : INotifyPropertyChanged
    {
        private int _MaxPoints = 400;
        private double? _TopBoundLine;
        private double? _BottomBoundLine;
        private string _Name;
        private bool _Visible = true;
        private double _Last;

        private IndexedQueue<ChartPoint> _Points { get; } = new IndexedQueue<ChartPoint>();
        public event EventHandler<EventArgs> CollectionChanged;
        public event EventHandler<EventArgs> DataShifted;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int MaxPoints { 
            get => _MaxPoints;
            set
            {
                if(_MaxPoints == value)
                {
                    return;
                }
                _MaxPoints = value;
                OnMaxPointsChanged();
                OnPropertyChanged();
            }
        }

        public void OnMaxPointsChanged()
        {

            Resize();
            //So new point total gets drawn immediately
            CollectionChanged?.Invoke(this, new EventArgs());
        }

        public double? TopBoundLine
        {
            get => _TopBoundLine;
            set
            {
                if (Nullable.Equals(_TopBoundLine, value))
                {
                    return;
                }
                _TopBoundLine = value;
                OnPropertyChanged();
            }
        }

        public double? BottomBoundLine
        {
            get => _BottomBoundLine;
            set
            {
                if (Nullable.Equals(_BottomBoundLine, value))
                {
                    return;
                }
                _BottomBoundLine = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _Name;
            set
            {
                if (string.Equals(_Name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Name = value;
                OnPropertyChanged();
            }
        }

        public bool Visible
        {
            get => _Visible;
            set
            {
                if (_Visible == value)
                {
                    return;
                }
                _Visible = value;
                OnVisibleChanged();
                OnPropertyChanged();
            }
        }

        public void OnVisibleChanged()
        {
            CollectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Returns the queue itself as a read-only list, so callers see the live points, not a
        /// copy.
        /// </summary>
        public IReadOnlyList<ChartPoint> Points => _Points;
        public void AddPoint(double y)
        {
            _Points.Enqueue(new ChartPoint() { Y = y });
            Resize();
            CollectionChanged?.Invoke(this, new EventArgs());
            // Last is set after CollectionChanged, so handlers of that event still read the
            // previous Last.
            Last = y;
        }
        public double Last
        {
            get => _Last;
            set
            {
                // Exact comparison: adding the same value twice in a row raises no PropertyChanged
                // for Last.
                if (_Last == value)
                {
                    return;
                }
                _Last = value;
                OnPropertyChanged();
            }
        }

        private void Resize()
        {
            // Trims to MaxPoints - 1 points: with MaxPoints 400, adding a 400th point makes the
            // count 400, which is over 399, so one is dropped. A MaxPoints of 0 or below empties
            // the queue, and the Count > 0 check ends the loop then.
            while (_Points.Count > MaxPoints-1 && _Points.Count > 0)
            {
                _Points.Dequeue();
                DataShifted?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Replace does not call Resize, so it can leave more than MaxPoints - 1 points until the
        /// next AddPoint or MaxPoints change trims them; it raises no DataShifted.
        /// </summary>
        public void Replace(IEnumerable<double> values)
        {
            _Points.Clear();
            _Points.AddAll(values.Select(i => new ChartPoint() { Y = i}));
            CollectionChanged?.Invoke(this, new EventArgs());
        }

        internal void Clear()
        {
            // CollectionChanged is raised only if points were actually removed, so clearing an
            // empty collection raises nothing.
            var c = _Points.Count;
            _Points.Clear();

            if(c != _Points.Count)
            {
                CollectionChanged?.Invoke(this, new EventArgs());
            }
        }
    }
}
