/*
 * Adds a CustomCenterOfRotation switch to the base offset. When the switch is off, every effective
 * getter returns 0 and Description reads "Using geometry settings". When it is on, the getters
 * return the stored offsets and Description summarizes them. The constructor subscribes its own
 * handler to PropertyChanged and runs it once, so Description is filled before any property
 * changes.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    public class CenterOfRotationOffset : CenterOfRotationOffsetBase
    {
        public CenterOfRotationOffset()
        {
            PropertyChanged += CenterOfRotationOffset_PropertyChanged;
            CenterOfRotationOffset_PropertyChanged(null, new PropertyChangedEventArgs(null));
        }

        private void CenterOfRotationOffset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If setting Description raises PropertyChanged, this return keeps the handler from
            // reacting to its own assignment.
            if (e.PropertyName == nameof(Description))
                return;

            if (!CustomCenterOfRotation)
            {
                Description = "Using geometry settings";
                return;
            }

            // The format writes an explicit sign and at most one decimal, e.g. front 12.34 gives
            // "Front: +12.3 mm" and 0 gives "Front: +0 mm".
            var parts = new List<string>
            {
                string.Format("Front: {0:+0.#;-0.#} mm", CenterOfRotationFrontOffset),
                string.Format("Right: {0:+0.#;-0.#} mm", CenterOfRotationRightOffset),
            };

            // Up is listed only beyond 0.1 mm either way, e.g. 0.05 is omitted while -0.3 adds
            // "Up: -0.3 mm".
            if (Math.Abs(CenterOfRotationTopOffset) > 0.1)
                parts.Add(string.Format("Up: {0:+0.#;-0.#} mm", CenterOfRotationTopOffset));

            Description = parts.Count > 0 ? string.Join(" · ", parts) : "Using geometry settings";
        }

        [JsonIgnore]
        public string Description { get; private set; }

        public bool CustomCenterOfRotation { get; set; }

        public override double GetEffectiveCenterOfRotationRightOffset()
        {
            return CustomCenterOfRotation ? CenterOfRotationRightOffset : 0;
        }

        public override double GetEffectiveCenterOfRotationFrontOffset()
        {
            return CustomCenterOfRotation ? CenterOfRotationFrontOffset : 0;
        }

        public override double GetEffectiveCenterOfRotationTopOffset()
        {
            return CustomCenterOfRotation ? CenterOfRotationTopOffset : 0;
        }
    }
}
