/*
 * Remembers, by category name, which effect categories are expanded in the UI.
 */
using System.Collections.Generic;

namespace Simhub.Plugins.Motion.Settings
{
    [PropertyChanged.AddINotifyPropertyChangedInterface]
    public class MotionUIState
    {

        public Dictionary<string, bool> ExpandedEffectCategories { get; }
           = new Dictionary<string, bool>();
    }
}
