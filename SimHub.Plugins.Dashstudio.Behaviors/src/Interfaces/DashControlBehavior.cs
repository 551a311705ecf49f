/*
 * Generic base classes that bind a behavior to one control type and, optionally, a settings
 * object. Initialize on the two-parameter class creates default settings if none were
 * deserialized, subscribes to their changes and then lets the one-parameter class store the
 * control. Any later settings change restores the control's editor values, notifies the control
 * and reapplies designer defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces
{
    public abstract class DashControlBehavior<T> : DashControlBehaviorBase
        where T : IDashControl
    {
        protected virtual T TargetItem { get; set; }
        public override void Initialize(IDashControl control)
        {
            // A control of another type leaves TargetItem unchanged.
            if (control is T t)
            {
                TargetItem = t;
            }
        }
        public override object GetTargetItem() => TargetItem;
    }

    public abstract class DashControlBehavior<TObject, TSettings> : DashControlBehavior<TObject>
        where TObject : IDashControl
        where TSettings : ISettingsBase, new()
    {
        private TSettings settings;
        [Newtonsoft.Json.JsonProperty("Settings")]
        protected TSettings Settings
        {
            get => settings;
            // Expects a non-null value, and links it back to this behavior before storing it.
            set
            {
                value.LinkedBehavior = this;
                settings = value;
            }
        }

        /// <summary>
        /// Json.NET's ShouldSerialize convention: Settings is left out of the JSON when it is a
        /// NoSettings.
        /// </summary>
        public bool ShouldSerializeSettings()
        {
            return !(Settings is NoSettings);
        }

        public virtual void DefaultSettingsCreated(TSettings settings)
        {

        }

        public override void Initialize(IDashControl control)
        {
            if (Settings is null)
            {
                Settings = new TSettings();
                DefaultSettingsCreated(Settings);
            }
            // Removing before adding keeps a single subscription when Initialize runs more than
            // once.
            Settings.PropertyChanged -= Settings_PropertyChanged;
            Settings.PropertyChanged += Settings_PropertyChanged;
            base.Initialize(control);
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Restoring comes before SetDesignerDefaults, so the defaults are applied over the
            // restored values.
            TargetItem?.RestoreOriginalEditorValues();
            TargetItem?.NotifyDashControlBehaviorDefinitionChanged();
            SetDesignerDefaults();
        }
    }

    public abstract class DashControlBehaviorBase : IDashControlBehavior, IDisposable
    {
        public abstract object GetTargetItem();
        public abstract void Initialize(IDashControl control);

        public virtual System.Windows.Controls.Control EditControl => null;

        public abstract void SetDesignerDefaults();
        public abstract string GetBehaviorName();
        public abstract string GetBehaviorCategory();
        public abstract void Update(GameReaderCommon.GameData data);
        public abstract IEnumerable<string> GetControlledProperties();
        public virtual void Dispose()
        {
        }
    }
}
