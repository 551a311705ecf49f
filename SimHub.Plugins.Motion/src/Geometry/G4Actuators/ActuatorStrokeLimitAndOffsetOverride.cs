/*
 * Keeps a readable Description in step with the inherited stroke limit and heave offset settings.
 * The constructor subscribes to its own PropertyChanged event and runs the handler once, so
 * Description is filled before any change happens. After that, every notification except
 * Description's own rebuilds the text, based on IsEnabled and the effective values.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators
{
    public class ActuatorStrokeLimitAndOffsetOverride : ActuatorStrokeLimitAndOffset
    {
        public ActuatorStrokeLimitAndOffsetOverride()
        {
            PropertyChanged += ActuatorStrokeLimitAndOffsetOverride_PropertyChanged;
            ActuatorStrokeLimitAndOffsetOverride_PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(null));
        }
        private void ActuatorStrokeLimitAndOffsetOverride_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This skips the notification raised by setting Description, so the handler does not
            // run again for its own update.
            if (e.PropertyName == nameof(Description))
            {
                return;
            }
            string desc;
            if (!IsEnabled)
            {
                desc = "Using geometry settings";
            }
            else
            {

                var _details = new List<string>();

                // The format "0.#" shows at most one decimal, so 120 prints as "120".
                _details.Add($"Stroke limit: {ActuatorsStrokeLimitEffective:0.#} mm");
                // The format "+0.#;-0.#" always prints a sign: 2.5 becomes "+2.5", -3 becomes
                // "-3", and 0 uses the first section, giving "+0".
                _details.Add($"Heave offset: {EffectiveHeaveOffset():+0.#;-0.#} mm");
                desc = _details.Count > 0 ? string.Join(" · ", _details) : "Default";
            }
            Description = desc;
        }
        private string _Description;
        [JsonIgnore]
        public string Description
        {
            get { return _Description; }
            private set
            {
                // An ordinal comparison means only a real change in the text raises a
                // notification.
                if (string.Equals(_Description, value, StringComparison.Ordinal)) return;
                _Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled == value) return;
                _IsEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }
}
