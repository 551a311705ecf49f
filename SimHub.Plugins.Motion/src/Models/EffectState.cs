/*
 * Holds observable state for one effect: the last motion result and the latest simple input and
 * output values. Each setter raises PropertyChanged only when the value really changes. Two chart
 * point collections, named "In" and "Out", are exposed for streaming charts.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;
using TaltaZa.Extensions;

namespace Simhub.Plugins.Motion.Models
{
    public class EffectState : INotifyPropertyChanged
    {
        public IMotionState LastEffectResult
        {
            get => this.lastEffectResult;
            internal set
            {
                if (Equals(this.lastEffectResult, value))
                    return;

                this.lastEffectResult = value;
                this.OnPropertyChanged();
            }
        }

        public double? SimpleIn
        {
            get => this.simpleIn;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a number as
                // different, so clearing a value to null still notifies once.
                if (Nullable.Equals(this.simpleIn, value))
                    return;

                this.simpleIn = value;
                this.OnPropertyChanged();
            }
        }

        public double? SimpleOut
        {
            get => this.simpleOut;
            set
            {
                if (Nullable.Equals(this.simpleOut, value))
                    return;

                this.simpleOut = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both collections are created once per instance and never replaced, so bindings to them
        /// stay valid.
        /// </summary>
        public SimpleStreamChartPointsCollection SimpleStreamChartPointsCollectionOut { get; } = new SimpleStreamChartPointsCollection() { Name = "Out" };
        public SimpleStreamChartPointsCollection SimpleStreamChartPointsCollectionIn { get; } = new SimpleStreamChartPointsCollection() { Name = "In" };

        private IMotionState lastEffectResult;
        private double? simpleIn;
        private double? simpleOut;

        #region INotifyPropertyChanged

        /// <summary>
        /// The field target puts NonSerialized on the compiler-generated delegate, so binary
        /// serialization skips subscribers.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
