/*
 * Base for behaviors that drive a gauge's minimum, maximum and value. Subclasses declare which of
 * the three they control. SetDesignerDefaults, Update and GetControlledProperties each consult
 * those same three flags, so a property is only written or reported when its flag is true. Update
 * writes either default or live values, depending on IsActive.
 */
using GameReaderCommon;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using System.Collections.Generic;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations
{
    public abstract class GaugeBehaviorBase<TSettings> : DashControlBehavior<IGaugeItem, TSettings>
               where TSettings : ISettingsBase, new()
    {

        protected abstract double GetValue(GameData data);
        public abstract bool ControlsMaximum();
        public abstract bool ControlsMinimum();
        public abstract bool ControlsValue();
        public abstract double GetMaximum();
        public abstract double GetDefaultValue();
        public abstract double GetMinimum();

        public override void SetDesignerDefaults()
        {
            if (ControlsMaximum())
            {
                TargetItem.SetMaximum(GetMaximum());
            }
            if (ControlsMinimum())
            {
                TargetItem.SetMinimum(GetMinimum());
            }
            if (ControlsValue())
            {
                TargetItem.SetValue(GetDesignerValue());
            }
        }

        /// <summary>
        /// Live data is used only while a game is running and a new data snapshot is present.
        /// </summary>
        public virtual bool IsActive(GameData data)
        {
            return data.GameRunning && data.NewData is not null;
        }

        public override void Update(GameData data)
        {
            // Maximum and minimum are pushed in both branches; only the value source changes, so
            // GetValue is called only while active.
            if (!IsActive(data))
            {
                if (ControlsMaximum())
                {
                    TargetItem.SetMaximum(GetMaximum());
                }
                if (ControlsMinimum())
                {
                    TargetItem.SetMinimum(GetMinimum());
                }
                if (ControlsValue())
                {
                    TargetItem.SetValue(GetDefaultValue());
                }
            }
            else
            {

                if (ControlsMaximum())
                {
                    TargetItem.SetMaximum(GetMaximum());
                }
                if (ControlsMinimum())
                {
                    TargetItem.SetMinimum(GetMinimum());
                }
                if (ControlsValue())
                {
                    TargetItem.SetValue(GetValue(data));
                }
            }

        }

        /// <summary>
        /// Lazy iterator: the flags are rechecked on each enumeration, and the yielded names match
        /// the three setters.
        /// </summary>
        public override IEnumerable<string> GetControlledProperties()
        {
            if (ControlsMaximum())
            {
                yield return "Maximum";
            }
            if (ControlsMinimum())
            {
                yield return "Minimum";
            }
            if (ControlsValue())
            {
                yield return "Value";
            }
        }

        /// <summary>
        /// Midpoint of the range, e.g. minimum -20 and maximum 80 give (100 / 2) + -20 = 30.
        /// </summary>
        public virtual double GetDesignerValue() => ((GetMaximum() - GetMinimum()) / 2) + GetMinimum();
    }
}
