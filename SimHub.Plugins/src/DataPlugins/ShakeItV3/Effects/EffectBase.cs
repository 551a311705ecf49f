/*
 * Abstract base for one haptic effect. Subclasses turn each frame of game data into a raw value in
 * GetEffectValue, may reshape the filtered value in GetEffectPostProcess, and say through
 * GetIsSupportedOnCurrentGame whether the game's feedback capabilities can drive them. The base
 * holds state for display: Algorythm, PreviewOutput, TestMode and LastOutputActivity raise
 * PropertyChanged only when the new value differs from the stored one, and OutputHistory keeps a
 * rolling window of recent outputs as plot points. GetEffectOutput builds one EffectOutput per
 * effect on first use and reuses it after that. Runtime members carry JsonIgnore, so they stay out
 * of serialized settings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using OxyPlot;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using SimHub.Plugins.DataPlugins.ShakeItV3.Utilities;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    public abstract class EffectBase : INotifyPropertyChanged
    {
        private string algorythm;
        private EffectOutput effectOutput;

        [JsonIgnore]
        public double MaxOutput;

        private double previewOutput;
        private bool testMode;
        private DateTime lastOutputActivity;

        /// <summary>
        /// The attribute targets the event's backing field, so binary serialization does not carry
        /// the subscribers along with the effect.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called for each data frame with the container that owns this effect; subclasses cast it
        /// to their own container type with "as".
        /// </summary>
        public abstract double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer);

        public abstract bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps);

        /// <summary>
        /// Empty by default; effects that build up state across frames, such as SpeedEffect's
        /// learned top speed, override it to clear that state.
        /// </summary>
        public virtual void ResetData()
        {
        }

        [JsonIgnore]
        public string Algorythm
        {
            get
            {
                return algorythm;
            }
            set
            {
                // Ordinal comparison also treats null equal to null, so setting null twice raises
                // no event.
                if (string.Equals(algorythm, value, StringComparison.Ordinal))
                {
                    return;
                }
                algorythm = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Algorythm)));
            }
        }

        /// <summary>
        /// The same EffectOutput instance is returned on every call; only its Container is
        /// re-pointed, so every holder of the reference sees the latest container.
        /// </summary>
        public EffectOutput GetEffectOutput(EffectsContainerBase container)
        {
            if (effectOutput == null)
            {
                effectOutput = new EffectOutput() { Container = container, Effect = this };
            }
            effectOutput.Container = container;
            return effectOutput;
        }

        public void AddOrUpdateMetric(FFBPlacement placement, string name, string value)
        {
        }

        [JsonIgnore]
        public virtual bool AllowTestMode => true;

        [JsonIgnore]
        public ObservableCollection<EffectMetric> Metrics { get; } = new ObservableCollection<EffectMetric>();

        [JsonIgnore]
        public BulkObservableCollection<DataPoint> OutputHistory { get; } = new BulkObservableCollection<DataPoint>();

        public EffectBase(string name, FFBPlacement location)
        {
            Name = name;
            Placement = location;
        }

        [JsonIgnore]
        public virtual string Name { get; }

        [JsonIgnore]
        public virtual FFBPlacement Placement { get; }

        [JsonIgnore]
        public double LastInput { get; set; }

        [JsonIgnore]
        public double LastOutput { get; set; }

        [JsonIgnore]
        public double PreviewOutput
        {
            get
            {
                return previewOutput;
            }
            set
            {
                // Exact double comparison: NaN never equals itself, so assigning NaN raises the
                // event every time.
                if (previewOutput == value)
                {
                    return;
                }
                previewOutput = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PreviewOutput)));
            }
        }

        [JsonIgnore]
        public DateTime? TestStart { get; set; }

        [JsonIgnore]
        public bool TestMode
        {
            get
            {
                return testMode;
            }
            internal set
            {
                if (testMode == value)
                {
                    return;
                }
                testMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TestMode)));
            }
        }

        [JsonIgnore]
        public DateTime LastOutputActivity
        {
            get
            {
                return lastOutputActivity;
            }
            internal set
            {
                if (DateTime.Equals(lastOutputActivity, value))
                {
                    return;
                }
                lastOutputActivity = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LastOutputActivity)));
            }
        }

    /// <summary>
    /// Appends one point with X stepping by 10 and keeps the newest 50. Example: with an empty
    /// history lastX is -10, so the first point gets X = 0 and the next X = 10; the 51st point (X =
    /// 500) pushes out X = 0, leaving X from 10 to 500.
    /// </summary>
    public void SetLastOutput(double value)
    {
        this.OutputHistory.DoBulk(() =>
        {
            // Determine the next X value based on the last DataPoint's X
            double lastX = this.OutputHistory.Count > 0
                ? this.OutputHistory.LastOrDefault().X
                : -10; // Default X if no points exist

            // Add the new DataPoint with the calculated X
            this.OutputHistory.Add(new DataPoint(lastX + 10, value));

            // Trim the queue to ensure it doesn't exceed the limit
            while (this.OutputHistory.Count > 50)
            {
                this.OutputHistory.RemoveAt(0); // Remove the oldest item
            }
        });
    }

        /// <summary>
        /// Pass-through by default; RoadTextureEffect overrides it to add grain.
        /// </summary>
        public virtual double GetEffectPostProcess(double filteredValue, GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainer)
        {
            return filteredValue;
        }

        public void Clear()
        {
            if (OutputHistory.Count > 0)
            {
                OutputHistory.Clear();
            }
        }

        internal void ClearOutputs()
        {
        }

        /// <summary>
        /// Only the Metrics collection is cleared. The clear is queued on the WPF dispatcher so the
        /// collection changes on the UI thread; the Count check runs on the calling thread, and the
        /// clear happens later.
        /// </summary>
        public virtual void Idle()
        {
            if (Metrics.Count > 0)
            {
                Application.Current.Dispatcher.InvokeAsync(() => Metrics.Clear());
            }
        }

        public virtual void SetPostFilterValue(double value)
        {
        }

        /// <summary>
        /// Helper for subclasses that raise notifications for their own properties by name.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null handler to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
