using System.Windows.Controls;

using Newtonsoft.Json;

#nullable enable
namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.Utilities
{
    /// <summary>
    /// Base for settings objects that build their own editing control on first use.
    /// </summary>
    public abstract class EditableBase
    {
        private UserControl? _editControl;

        /// <summary>
        /// The control is UI state, so it is left out of the saved JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public UserControl EditControl
        {
            get
            {
                // Built once and then reused, so later reads return the same control instance.
                _editControl = _editControl ?? GetEditControl();
                return _editControl;
            }
        }

        protected abstract UserControl GetEditControl();
    }
}
