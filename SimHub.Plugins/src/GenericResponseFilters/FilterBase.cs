using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.GenericResponseFilters
{
    /// <summary>
    /// An abstract input/output filter
    /// </summary>
    public abstract class FilterBase : IAbstractSerialize, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Importing; true only between GetImportLock and Dispose of that lock.
        /// </summary>
        private bool importing;

        /// <summary>
        /// Get whether or not the filter is in 'import' lock
        /// </summary>
        protected bool Importing
        {
            get { return this.importing; }
            // Only ImportLock sets this, so derived filters can read the state but not change it.
            private set
            {
                if (this.importing == value)
                    return;

                this.importing = value;
                // Raised on both entering and leaving the lock.
                this.OnPropertyChanged();
            }
        }

        /// <param name="input">Input is within bounds of HighSimulationBound and LowSimulationBound</param>
        /// <returns>Output between 0 and 1</returns>
        public abstract double GetOutput(double input);

        /// <summary>
        /// Created lazily by the FilterPreviewModel getter and kept for the filter's lifetime.
        /// </summary>
        FilterPreviewModel filterPreviewModel;

        /// <summary>
        /// Returns a lock that whilst disposed can prevent callbacks etc from happening
        /// </summary>
        /// <returns></returns>
        public ImportLock GetImportLock()
        {
            return new ImportLock(this);
        }

        /// <summary>
        /// Runs while Importing is still true, before it is cleared.
        /// </summary>
        protected virtual void OnImportLockExiting() { }
        /// <summary>
        /// Runs after Importing is false, so work done here is no longer inside the lock.
        /// </summary>
        protected virtual void OnImportLockExited() { }

        /// <summary>
        /// Fine grained mechanism for defining changes in filter behaviour
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The preview model listens to this to rebuild its curve, so a changed setting that skips
        /// this call leaves a stale chart.
        /// </summary>
        public void RaiseSettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Set before the derived hook runs, so overrides of Deserializing already see
        /// IsDeserializing as true.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
            Deserializing();
        }

        protected virtual void Deserializing()
        {
        }

        /// <summary>
        /// Cleared before Deserialized runs, so overrides of it see IsDeserializing as false.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            Deserialized();
        }

        protected virtual void Deserialized()
        {
        }

        /// <summary>
        /// A chance to set defaults if needed on app startup
        /// </summary>
        public virtual void SetDefaults() { }

        /// <summary>
        /// Short type name without the namespace.
        /// </summary>
        public string TypeName
        {
            get { return this.GetType().Name.ToString(); }
        }

        private bool isDeserializing;
        [JsonIgnore]
        protected bool IsDeserializing
        {
            get
            {
                return this.isDeserializing;
            }
            private set
            {
                if (this.isDeserializing == value)
                    return;

                this.isDeserializing = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Upper end of the input range that the preview samples; derived filters may override it.
        /// </summary>
        [JsonIgnore]
        public virtual double HighSimulationBound
        {
            get
            {
                return 1.0;
            }
        }

        [JsonIgnore]
        public virtual double LowSimulationBound
        {
            get
            {
                return 0.0;
            }
        }

        [JsonIgnore]
        public FilterPreviewModel FilterPreviewModel
        {
            get
            {
                // Runs on every read, so SetDefaults overrides must do nothing once defaults
                // exist.
                SetDefaults(); // for now do this each time in case it's only some defaults

                // Double-checked creation so that concurrent readers share one model, which
                // subscribes to SettingsChanged.
                if (this.filterPreviewModel == null)
                {
                    lock (this)
                    {
                        this.filterPreviewModel = this.filterPreviewModel ?? new FilterPreviewModel(this);
                    }
                }

                return this.filterPreviewModel;
            }
        }

        /// <summary>
        /// An import lock for <see cref="FilterBase"/> retrieved from <see cref="FilterBase.GetImportLock"/>
        /// </summary>
        public class ImportLock : IDisposable
        {
            public ImportLock(FilterBase filter)
            {
                filter.Importing = true;
                this.Filter = filter;
            }

            private FilterBase Filter { get; }

            /// <summary>
            /// The order matters: exiting hook, then clear the flag, then exited hook.
            /// </summary>
            public void Dispose()
            {
                this.Filter.OnImportLockExiting();
                this.Filter.Importing = false;
                this.Filter.OnImportLockExited();
            }
        }
    }
}
