/*
 * Holds a dash-action button's settings: the action to trigger, the fixed list of choices for an
 * editor, and a linked behavior kept out of the JSON. Both setters skip unchanged values and raise
 * PropertyChanged otherwise, so bound editors refresh only on real changes.
 */
using SimHub.Plugins.Dashstudio.Behaviors.Core.Implementations;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Buttons
{
    public class DashActionSettings : INotifyPropertyChanged, ISettingsBase
    {
        /// <summary>
        /// Defaults to ActionA, so new settings trigger action A until changed.
        /// </summary>
        DashActions action = DashActions.ActionA;

        public DashActions Action
        {
            get => action; set
            {
                if (action == value)
                    return;
                action = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built afresh on each read and not serialized; it yields the four actions in order A to
        /// D.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<DashActions> Actions
        {
            get
            {
                yield return DashActions.ActionA;
                yield return DashActions.ActionB;
                yield return DashActions.ActionC;
                yield return DashActions.ActionD;

            }
        }

        DashControlBehaviorBase linkedBehavior;

        [JsonIgnore]
        public DashControlBehaviorBase LinkedBehavior
        {
            get => linkedBehavior;
            set {
                // object.Equals treats two nulls as equal, so clearing an already empty link
                // raises no event.
                if (object.Equals(linkedBehavior, value))
                    return;

                linkedBehavior = value;
                OnPropertyChanged();

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
