/*
 * Runs each motion component's output through one post-processing filter, working in a
 * scale-relative range. Components without an active scale are left as they are. The one Filter
 * instance gets each scaled component's value in list order.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Effects.Filters
{
    class FilterPostProcessing
    {
        public IList<MotionEffectComponent> Process(IList<MotionEffectComponent> components, IPostProcessingEffectSettings postProcessingSettings) 
        {
            for (int i = 0; i < components.Count; i++)
            {
                var component = components[i];
                var scale = component.GetActiveScale();

                if (scale != null)
                {
                    // The output is divided by the scale's ScaleTo before filtering and multiplied
                    // back afterwards. For example, an output of 50 with ScaleTo 100 goes into the
                    // filter as 0.5, and a filtered 0.4 comes out as 40.
                    var value = component.OutputValue / scale.ScaleTo;
                    var filteredValue = postProcessingSettings.Filter.GetOutput(value);

                    // The new component replaces the old one inside the list that was passed in.
                    // The returned list is the caller's own list, changed in place, not a copy.
                    components[i] = new MotionEffectComponent(component, filteredValue * scale.ScaleTo);
                }
            }
            
            return components;
        }
    }
}
