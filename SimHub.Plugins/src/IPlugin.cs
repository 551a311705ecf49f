/*
 * Supplies helpers that plugins and their settings screens use around the PluginManager. A
 * plugin's settings control can be wrapped in a width-limited section, and GDI bitmaps can be
 * turned into WPF images for icons. PluginBase sends property registration and updates to the
 * PluginManager, always passing the plugin's own runtime type as the owner. SystemInfoEntry
 * exposes a named reading pulled from a provider delegate and raises change notifications so bound
 * views refresh. InputMapping describes a trigger, a target and a press type, and checks whether
 * its target is a generated input action.
 */
using System.Windows;
using System.Windows.Controls;
using FastMember;
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.AlnoNor;
using TaltaZa;
using WelraLix;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Interop;
using SimHub.Plugins.Styles;
using System;

namespace SimHub.Plugins
{
	public class MainTabContent
	{
		public SettingscontrolTarget target { get; set; }
		public System.Windows.Controls.Control Control { get; set; }
		public ITranslatableString Title { get; set; }
		public int Priority { get; set; }
	}

	public static class IWPFSettingsExtensions
	{
		public static System.Windows.Controls.Control GetWidthLimitedWPFSettingsControl( this IWPFSettings iWPFSettings,
			SimHub.Plugins.PluginManager pluginManager )
		{
			// A null control is returned as is, without a wrapper, so callers can still tell that
			// the plugin offers no settings UI.
			var control = iWPFSettings.GetWPFSettingsControl( pluginManager );

			if (ReferenceEquals(control, null))
			{
				return control;
			}

			return new SHLimitedWidthSection()
			{
				Content = control,
			};
		}
	}

	public static class IWpfSettingsExtensions
	{
		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
		public static extern bool DeleteObject(IntPtr hObject);

		public static BitmapSource ToIcon(this IWPFSettings settings, System.Drawing.Bitmap source)
		{
			// GetHbitmap creates a GDI handle outside the garbage collector's reach, so
			// DeleteObject must run after the conversion, or each call leaks one GDI object.
			var hBitmap = source.GetHbitmap();
			var result = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			DeleteObject(hBitmap);
			return result;
		}
	}

    public abstract class PluginBase : IPlugin
    {
	    public PluginManager PluginManager { get; set; }

	    public abstract void  End(PluginManager pluginManager);

	    public abstract void  Init(PluginManager pluginManager);

	    protected void AddProperty<T>( string v, T defaultValue)
	    {
		    // GetType() gives the concrete subclass, so each plugin registers properties under its
		    // own type; PluginManager must be assigned before these helpers are called.
		    PluginManager.AddProperty(v, GetType(), defaultValue, null);
	    }

	    protected void SetPropertyValue<T>(string name, T value)
	    {
		    PluginManager.SetPropertyValue(name, GetType(), value);
	    }
    }

    [DebuggerDisplay("{Name}")]
    public class SystemInfoEntry : IComparable, INotifyPropertyChanged
    {
        private string _Name;
	    public string Name
	    {
		    get => _Name;
		    set
		    {
			    // Ordinal comparison means assigning an identical string raises no notification; a
			    // change only in letter case still counts as a change.
			    if (String.Equals(_Name, value , StringComparison.Ordinal ))
			    {
				    return;
			    }

			    _Name = value;
			    OnPropertyChanged();
		    }
	    }
        private Func<object> _ValueProvider;

	    public Func<object> ValueProvider
	    {
		    get => _ValueProvider;
		    set
		    {
			    if (Equals(_ValueProvider, value))
			    {
				    return;
			    }

			    _ValueProvider = value;
			    // DisplayValue is computed from the provider, so replacing the provider must also
			    // refresh anything bound to it.
			    OnPropertyChanged( "DisplayValue" );
			    OnPropertyChanged( "ValueProvider" );
		    }
	    }

        public int CompareTo(object obj)
        {
            // Entries sort by Name using culture-sensitive string comparison against the other
            // entry's Name.
            return Name.CompareTo((obj as SystemInfoEntry).Name);
        }



        /// <summary>
        /// Wraps the provider result in parentheses: a provider returning 42 shows "(42)", and one
        /// returning null shows "(NULL)".
        /// </summary>
        public string DisplayValue { get => string.Format("({0})", ValueProvider() ?? "NULL"); }

        /// <summary>
        /// The reading's current value (null without a provider).
        /// </summary>
        public object GetValue()
        {
            return ValueProvider?.Invoke();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets callers refresh bound displays when the provided value changes while the provider
        /// itself stays the same.
        /// </summary>
        public void NotifyChange()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayValue"));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class InputMapping : Mapping , IInputMapping
    {
        [JsonIgnore]
        public string FullQualifiedAction { get => string.Format("{0} {1}", Trigger, PressType); }

        public InputMapping()
        {
            PressType = PressType.ShortPress;
        }

        public override string Target
        {
            get => base.Target;
            set => base.Target = value;
        }

        [JsonIgnore]
        public bool IsInputMapping
        {
            get
            {
                // A null Target is replaced by "" so the lookup never receives a null key; a
                // target with no generated action counts as not an input.
                PluginManager.Instance.GeneratedActions.TryGetValue(Target ?? "", out GeneratedAction value);
                return value?.IsInput ?? false;
            }
        }

        private PressType _PressType;
        public PressType PressType {
            get => _PressType;
            // FullQualifiedAction depends on PressType, so both names are notified on change.
            set{if (_PressType == value){return;}_PressType = value;OnPropertyChanged("FullQualifiedAction");OnPropertyChanged();}
        }

        public override string ToString()
        {
            // An empty description adds no suffix; otherwise it is appended in parentheses, e.g.
            // trigger "A", target "B", LongPress gives "When [A] long pressed then [B] (desc)".
            var text = (GameRestriction ?? new SupportedGameList()).Description;
            if(text.Length > 0){text = " ("+text+")";}
            
            switch (PressType)
            {
                case PressType.ShortPress:
                    return string.Format("When [{0}] pressed then [{1}]{2}", Trigger, Target, text);
                case PressType.LongPress:
                    return string.Format("When [{0}] long pressed then [{1}]{2}", Trigger, Target, text);
                case PressType.During:
                    return string.Format("While [{0}] is pressed then [{1}]{2}", Trigger, Target,text);
	            // Press types without a sentence template produce an empty string.
	            default:
		            return "";
            }
        }
    }
}
