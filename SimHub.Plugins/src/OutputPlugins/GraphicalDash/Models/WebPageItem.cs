/*
 * Describes a dashboard element that shows a web page, with a start address, a transparency
 * setting and a click-through setting. Each setter returns early when the value is unchanged;
 * otherwise it raises a change notification. Property names come from WebPageItemBindings through
 * expressions rather than string literals. FreezeWhenRunning is derived from ClickThrough.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using GameReaderCommon;
using System.Dynamic;
using Newtonsoft.Json;
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_webpageview.png")]
    public class WebPageItem : DrawableItem
    {
        public WebPageItem() 
            : base()
        {
        }
        
        [Category("Rectangle")]
        [Browsable(false)]
        public override string ComponentTypeName => "Web page view";

        private string _StartAddress;

        [Category("Web Page")]
        public string StartAddress
        {
            get
            {
                return _StartAddress;
            }
            set
            {
                // Ordinal comparison is case-sensitive, so changing only the letter case still
                // counts as a change and raises a notification.
                if (string.Equals(_StartAddress, value, StringComparison.Ordinal))
                    return;
                _StartAddress = value;
                OnPropertyChanged(ReflectionHelper<WebPageItemBindings>.GetPropertyName(i => i.StartAddress));
            }
        }

        private bool _AllowTransparency;

        /// <summary>
        /// This property is read-only and not serialized; it always equals ClickThrough, so it is
        /// never stored separately.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public override bool FreezeWhenRunning { get => ClickThrough; }

        [Category("Web Page"), NoBinding]
        public bool AllowTransparency
        {
            get
            {
                return _AllowTransparency;
            }
            set
            {
                if(_AllowTransparency == value)
                    return;
                _AllowTransparency = value;
                OnPropertyChanged(ReflectionHelper<WebPageItemBindings>.GetPropertyName(i => i.AllowTransparency));
            }
        }

        private bool _ClickThrough;

        [Category("Web Page")]
        public bool ClickThrough
        {
            get => _ClickThrough;
            set
            {
                if (_ClickThrough == value)
                    return;
                _ClickThrough = value;

                // FreezeWhenRunning has no backing field, so listeners learn of its change only
                // through this extra notification, raised alongside the one for ClickThrough.
                OnPropertyChanged(ReflectionHelper<WebPageItemBindings>.GetPropertyName(i => i.FreezeWhenRunning));
                OnPropertyChanged(ReflectionHelper<WebPageItemBindings>.GetPropertyName(i => i.ClickThrough));
            }
        }
    }
}
