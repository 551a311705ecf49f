/*
 * A color-picker setting that holds a System.Drawing.Color. It publishes the color to property
 * consumers as an HTML color string under its PropertyName. AllowAlpha is a plain flag that raises
 * a change notification only when its value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using NCalc;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.Styles;
using Image = System.Drawing.Image;

namespace SimHub.Plugins.SettingsBuilderModule
{
    public class ColorEntry : PropertyEntryBase<Color>
    {
        [JsonIgnore]
        public override string TypeTitle => "Color picker";

        public override bool Shown => true;

        private bool _allowAlpha;
        public bool AllowAlpha
        {
            get => _allowAlpha;
            set
            {
                if (_allowAlpha == value)
                {
                    return;
                }
                _allowAlpha = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AllowAlpha"));
            }
        }

        public ColorEntry()
        {
            // The current and default values both start as white, so a new entry begins at its
            // default.
            CurrentValue = Color.White;
            DefaultValue = Color.White;
        }

        /// <summary>
        /// Yields nothing when PropertyName is null or empty. Otherwise it yields one pair whose
        /// value is the color after ToHtml, so consumers see a string and not a Color.
        /// </summary>
        public override IEnumerable<KeyValuePair<string, object>> GetProperties(bool scoped = true)
        {
            if (!string.IsNullOrEmpty(PropertyName))
            {
                yield return new KeyValuePair<string, object>(PropertyName, CurrentValue.ToHtml());
            }
        }

        public override object GetValue(string name)
        {
            // The name comparison ignores case, and any other name returns null.
            return name.Equals(PropertyName, StringComparison.InvariantCultureIgnoreCase) ? CurrentValue.ToHtml() : null;
        }
    }
}
