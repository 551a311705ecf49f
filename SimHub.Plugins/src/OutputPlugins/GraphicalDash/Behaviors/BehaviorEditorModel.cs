/*
 * View model linking one dash control to the behaviors it can take. CurrentBehavior reads and
 * writes Control.Behavior directly, and SelectedBehavior has no field of its own. SelectedBehavior
 * is found by matching each descriptor's Type against the current behavior's runtime type.
 * Selecting a descriptor first stores the outgoing behavior under its type, then reuses a stored
 * instance or creates one with Activator. Switching away and back therefore brings back the
 * earlier instance and its settings for the life of this model. Control and AvailableBehaviors
 * must be set before the derived properties are read.
 */
using System.Linq;
using TaltaZa.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChanged;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors
{
    [AddINotifyPropertyChangedInterface]
    public class BehaviorEditorModel : INotifyPropertyChanged
    {
        private IDashControl _control;
        private List<BehaviorDescriptor> _availableBehaviors;
        /// <summary>
        /// Holds at most one behavior instance per behavior type, so reselecting a type returns the
        /// instance used before rather than a new one.
        /// </summary>
        private Dictionary<Type,DashControlBehaviorBase> BehaviorCache = new Dictionary<Type, DashControlBehaviorBase>();

        public event PropertyChangedEventHandler PropertyChanged;

        public DashControlBehaviorBase CurrentBehavior
        {
            get
            {
                // Control must be set before this is read.
                return Control.Behavior; 
            }
            set
            {
                if (Equals(CurrentBehavior, value))
                {
                    return;
                }
                Control.Behavior = value;
                // SelectedBehavior is derived from CurrentBehavior, so bindings to it are notified
                // as well.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedBehavior)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentBehavior)));   
            }
        }

        public IDashControl Control
        {
            get
            {
                return _control; 
            }
            set
            {
                if (Equals(_control, value))
                {
                    return;
                }
                _control = value;
                // A new control brings a different behavior, so both derived properties are
                // announced.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentBehavior)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedBehavior)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Control)));
            }
        }

        public List<BehaviorDescriptor> AvailableBehaviors
        {
            get
            {
                return _availableBehaviors; 
            }
            set
            {
                if (Equals(_availableBehaviors, value))
                {
                    return;
                }
                _availableBehaviors = value;
                // The selected descriptor is looked up in this list, so replacing the list can
                // change the result.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedBehavior)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AvailableBehaviors)));
            }
        }

        public BehaviorDescriptor SelectedBehavior
        {
            get
            {
                // With no behavior, the lookup compares each Type with null and so returns the
                // "None" entry. With a behavior, it returns the first descriptor of exactly that
                // runtime type.
                return _availableBehaviors.FirstOrDefault(i => i.Type == CurrentBehavior?.GetType());
            }
            set
            {
                if (Equals(SelectedBehavior, value))
                {
                    return;
                }

                if (CurrentBehavior != null)
                {
                    // The outgoing instance is kept under its type, so its settings come back if
                    // that type is selected again.
                    BehaviorCache.GetOrAdd(CurrentBehavior.GetType(), () => CurrentBehavior);
                }

                // A null Type marks the "None" entry.
                if (value.Type != null)
                {
                    CurrentBehavior = BehaviorCache.GetOrAdd(value.Type, () =>  Activator.CreateInstance(value.Type) as DashControlBehaviorBase);
                    // The control is renamed after the new behavior, and the else branch reverts
                    // the name.
                    Control.SetName(CurrentBehavior.GetBehaviorName());
                }
                else
                {
                    CurrentBehavior = null;
                    Control.RestoreOriginalName();
                }   
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedBehavior)));
            }
        }

        public BehaviorEditorModel()
        {
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
