using System;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins
{
    /// <summary>
    /// Wraps a generated property by name, refetching it when it has been deleted
    /// Or marks the name as a context, variable or setting reference
    /// </summary>
    internal class PropertyEntryWrapper
    {
        DateTime lastAttempt;

        public PropertyEntryWrapper(string name)
        {
            // A null name becomes an empty string, so the prefix checks below never throw.
            Name = (name ?? "").ToLowerInvariant();
            UpdateKVP();

            // A name that matches a generated property is never flagged as a context, variable or
            // setting, even when it has one of those prefixes.
            if (Kvp == null)
            {                
                if (Name.StartsWith("context."))
                {
                    IsContext = true;
                    return;
                }
                else if (Name.StartsWith("variable."))
                {
                    IsVariable = true;
                    // Taken from the original name, so the variable name keeps its case. 9 is the
                    // length of "variable.".
                    VariableName = name.Substring(9);
                    return;
                }
                else if (Name.ToLower().StartsWith("settings."))
                {
                    IsSetting = true;
                }
            }

        }


        /// <summary>
        /// Gets the value of the wrapped class
        /// </summary>
        /// <returns></returns>
        public object GetValue()
        {
            UpdateKVP();
            // Null whenever no property is held, for example while throttled or for a context,
            // variable or setting name.
            return Kvp?.Evaluate();                        
        }

        void UpdateKVP()
        {
            // Fetches when there is no entry yet or the held entry is marked deleted; a live entry
            // is kept as is.
            if (Kvp == null || Kvp.IsDeleted == true)
            {
                // Context, variable and setting names are never looked up among the generated
                // properties.
                if (IsVariable || IsContext || IsSetting) { return; };

                //Only refetch the properties every 50ms rather than per frame
                if (Kvp == null)
                {
                    // The 50 ms throttle applies only when nothing is held. A deleted entry is
                    // refetched on the next call.
                    if ((DateTime.UtcNow - lastAttempt).TotalMilliseconds < 50)
                    {
                        return;
                    }
                }

                if (PluginManager.Instance.GeneratedProperties.TryGetValue(Name, out var kvp))
                {
                    Kvp = kvp;
                }
                else
                {
                    Kvp = null;
                }

                // Recorded after every lookup, whether it found a property or not.
                lastAttempt = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// The PropertyEntry if this is not a variable, will be refetched if deleted
        /// </summary>
        public PropertyEntry Kvp { get; set; }

        /// <summary>
        /// The lower cased name of this 
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Whether this wrapped a variable name
        /// </summary>
        public bool IsVariable { get; }

        public string VariableName { get; }

        /// <summary>
        /// Whether this encapsulates a setting property eg Settings.PropertyName
        /// </summary>
        public bool IsSetting { get; }

        public DashboardFormulaVariable VariableInstance { get; internal set; }

        public bool IsContext { get; }
    }
}
