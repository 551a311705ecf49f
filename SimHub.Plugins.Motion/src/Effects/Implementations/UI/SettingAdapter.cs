/*
 * Exposes an effect's settings, typed as TSettings, for UI binding and keeps them in step with the
 * effect. The constructor throws ArgumentException when the effect's settings are of another type,
 * then subscribes to the effect's PropertyChanged. When SettingsBase changes, the adapter reads it
 * again and raises PropertyChanged for Settings, but only when the instance differs from the one
 * it already holds.
 */
using System;
using System.ComponentModel;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    public class SettingAdapter<TSettings> : INotifyPropertyChanged where TSettings : MotionEffectSettingsBase, IMotionEffectSettings, new()
    {
        private TSettings _settings;
        public SettingAdapter(IMotionEffect effect)
        {
            if (effect.SettingsBase is not TSettings)
                throw new ArgumentException("Effect settings must be of type TSettings");
            Settings = (TSettings)effect.SettingsBase;
            effect.PropertyChanged += Effect_PropertyChanged;
        }

        private void Effect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IMotionEffect.SettingsBase))
                Settings = (TSettings)((IMotionEffect)sender).SettingsBase;
        }

        public TSettings Settings {
            get => _settings;
            private set {
                // Skips the notification when the value is the same object or compares equal, so
                // bindings do not refresh for nothing.
                if(Equals(_settings, value))
                    return;
                _settings = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Settings)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
