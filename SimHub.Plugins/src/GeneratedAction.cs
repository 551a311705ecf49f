/*
 * Describes one plugin action: its plugin and action names, a hidden flag, an input flag and three
 * callbacks that take the PluginManager and a string. The three names are set once through the
 * constructor, because their setters are private. The other properties can be set by anyone. Every
 * setter returns early when the value is unchanged, so PropertyChanged is raised only on a real
 * change, which keeps bound views from refreshing needlessly.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins
{
    public class GeneratedAction : IAction, INotifyPropertyChanged
    {
        private string pluginName;
        private string actionName;
        private string friendlyPluginName;
        private bool hidden;
        private Action<PluginManager, string> actionEnd;
        private Action<PluginManager, string> actionStart;
        private Action<PluginManager, string> pressFallback;
        private bool isInput;

        /// <summary>
        /// Events raised here reach no handlers, since nothing can subscribe before the object
        /// exists.
        /// </summary>
        public GeneratedAction(string pluginName, string friendlyPluginName, string actionName)
        {
            PluginName = pluginName;
            FriendlyPluginName = friendlyPluginName;
            ActionName = actionName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string PluginName
        {
            get { return pluginName; }
            private set
            {
                // Ordinal comparison means "Abc" and "abc" count as different and do raise a
                // change; two nulls count as equal.
                if (string.Equals(pluginName, value, StringComparison.Ordinal))
                {
                    return;
                }
                pluginName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PluginName)));
            }
        }

        public string ActionName
        {
            get { return actionName; }
            private set
            {
                if (string.Equals(actionName, value, StringComparison.Ordinal))
                {
                    return;
                }
                actionName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActionName)));
            }
        }

        public string FriendlyPluginName
        {
            get { return friendlyPluginName; }
            private set
            {
                if (string.Equals(friendlyPluginName, value, StringComparison.Ordinal))
                {
                    return;
                }
                friendlyPluginName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FriendlyPluginName)));
            }
        }

        public bool Hidden
        {
            get { return hidden; }
            set
            {
                if (hidden == value)
                {
                    return;
                }
                hidden = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Hidden)));
            }
        }

        public Action<PluginManager, string> ActionEnd
        {
            get { return actionEnd; }
            set
            {
                // The static object Equals treats two delegates as equal when they have the same
                // target and method list, so assigning an equivalent lambda instance may not raise
                // a change, while two nulls are equal.
                if (Equals(actionEnd, value))
                {
                    return;
                }
                actionEnd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActionEnd)));
            }
        }

        public Action<PluginManager, string> ActionStart
        {
            get { return actionStart; }
            set
            {
                if (Equals(actionStart, value))
                {
                    return;
                }
                actionStart = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActionStart)));
            }
        }

        public Action<PluginManager, string> PressFallback
        {
            get { return pressFallback; }
            set
            {
                if (Equals(pressFallback, value))
                {
                    return;
                }
                pressFallback = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PressFallback)));
            }
        }

        public bool IsInput
        {
            get { return isInput; }
            set
            {
                if (isInput == value)
                {
                    return;
                }
                isInput = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsInput)));
            }
        }

        /// <summary>
        /// Protected so subclasses can raise notifications for their own properties; with no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

}
