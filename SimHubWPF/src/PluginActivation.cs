/*
 * Holds one plugin's activation settings and change notifications for binding. Only ClassName,
 * IsEnabled, ShowInMainMenu and ShowInMainMenuPosition are serialised to JSON; every other
 * property is JsonIgnore. Every setter returns early when the value is unchanged, so
 * PropertyChanged fires only on real changes. Setters for source values also notify the properties
 * derived from them: Allowed and CanToggleMainMenu. Changing the enabled flag or either main-menu
 * setting marks IsDirty, which stays true until CleanDirty is called.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using SimHub.Plugins;
using WelraLix;

namespace SimHubWPF;

public class PluginActivation : INotifyPropertyChanged
{
    private bool allowNonCertified;
    private ITranslatableString name;
    private string className;
    private Type type;
    private string author;
    private bool isEnabled;
    private bool isDirty;
    private bool isCertified;
    /// <summary>
    /// Nullable, so "not set" (null) is kept apart from an explicit false.
    /// </summary>
    private bool? showInMainMenu;
    private int showInMainMenuPosition;
    private ITranslatableString description;
    private bool showInMainMenuDefault;
    private bool isAddon;
    private string addOnInfoUrl;
    private bool isBeta;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
        // With no subscribers, the null-conditional invoke does nothing.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    ///     Holds the current user decision.
    /// </summary>
    /// <remarks>
    ///     If the current user decision is to allow unknown plugins then they are always allowed and <see cref="IsCertified"/> is not considered.
    /// </remarks>
    [JsonIgnore]
    public bool AllowNonCertified
    {
        get => allowNonCertified;
        set
        {
            if (allowNonCertified == value) return;
            allowNonCertified = value;
            // Allowed is computed from this flag, so its bindings are notified too.
            RaisePropertyChanged(nameof(Allowed));
            RaisePropertyChanged(nameof(AllowNonCertified));
        }
    }

    /// <summary>
    ///     Indicates if this plugin is allowed to run based on the current user setting (<see cref="AllowNonCertified"/> and if the plugin is  <see cref="IsCertified"/>.
    /// </summary>
    [JsonIgnore]
    public bool Allowed => AllowNonCertified || IsCertified;

    [JsonIgnore]
    public ITranslatableString Name
    {
        get => name;
        set
        {
            // The static object.Equals treats two nulls as equal and otherwise defers to name's
            // own Equals.
            if (Equals(name, value)) return;

            name = value;
            RaisePropertyChanged(nameof(Name));
        }
    }

    public string ClassName
    {
        get => className;
        set
        {
            // string.Equals here is ordinal and case-sensitive, so "Plugin" and "plugin" count as
            // a change.
            if (string.Equals(className, value)) return;

            className = value;
            RaisePropertyChanged(nameof(ClassName));
        }
    }

    [JsonIgnore]
    public Type Type
    {
        get => type;
        set
        {
            if (type == value) return;

            type = value;
            // CanToggleMainMenu is derived from Type, so it is notified along with it.
            RaisePropertyChanged(nameof(CanToggleMainMenu));
            RaisePropertyChanged(nameof(Type));
        }
    }

    [JsonIgnore]
    public string Author
    {
        get => author;
        set
        {
            if (string.Equals(author, value)) return;

            author = value;
            RaisePropertyChanged(nameof(Author));
        }
    }

    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value) return;

            isEnabled = value;
            // IsDirty is raised before OnIsEnabledChanged sets it. A listener at that moment reads
            // the old value, and the setter raises IsDirty again if it flips.
            RaisePropertyChanged(nameof(IsDirty));
            OnIsEnabledChanged();
            RaisePropertyChanged(nameof(IsEnabled));
        }
    }

    /// <summary>
    ///     is true if a setting has changed that requires saving
    /// </summary>
    [JsonIgnore]
    public bool IsDirty
    {
        get => isDirty;
        // The setter is private: only the three change hooks set it true and CleanDirty sets it
        // false. Edits to Name, ClassName and the other properties never mark it dirty.
        private set
        {
            if (isDirty == value) return;

            isDirty = value;
            RaisePropertyChanged(nameof(IsDirty));
        }
    }

    /// <summary>
    /// Call this after saving. IsDirty is raised only if it was true.
    /// </summary>
    public void CleanDirty()
    {
        IsDirty = false;
    }

    [JsonIgnore]
    public bool IsCertified
    {
        get => isCertified;
        set
        {
            if (isCertified == value) return;

            isCertified = value;
            RaisePropertyChanged(nameof(Allowed));
            RaisePropertyChanged(nameof(IsCertified));
        }
    }

    public bool? ShowInMainMenu
    {
        get => showInMainMenu;
        set
        {
            // Nullable.Equals treats null and null as equal but null and false as different, so
            // moving from unset to false marks the plugin dirty.
            if (Nullable.Equals(showInMainMenu, value)) return;

            showInMainMenu = value;
            OnShowInMainMenuChanged();
            RaisePropertyChanged(nameof(ShowInMainMenu));
        }
    }

    public int ShowInMainMenuPosition
    {
        get => showInMainMenuPosition;
        set
        {
            if (showInMainMenuPosition == value) return;

            showInMainMenuPosition = value;
            OnShowInMainMenuPositionChanged();
            RaisePropertyChanged(nameof(ShowInMainMenuPosition));
        }
    }

    protected void OnShowInMainMenuPositionChanged()
    {
        IsDirty = true;
    }

    protected void OnShowInMainMenuChanged()
    {
        IsDirty = true;
    }

    protected void OnIsEnabledChanged()
    {
        IsDirty = true;
    }

    /// <summary>
    /// IsAssignableFrom gives false for a null Type, so a plugin without a Type cannot toggle the
    /// menu. A type implementing IWPFSettings gives true.
    /// </summary>
    [JsonIgnore] public bool CanToggleMainMenu => typeof(IWPFSettings).IsAssignableFrom(Type);

    [JsonIgnore]
    public ITranslatableString Description
    {
        get => description;
        // Internal setters let only this assembly fill in the descriptive metadata. These values
        // are JsonIgnore, so they are not restored from saved settings.
        internal set
        {
            if (Equals(description, value)) return;

            description = value;
            RaisePropertyChanged(nameof(Description));
        }
    }

    [JsonIgnore]
    public bool ShowInMainMenuDefault
    {
        get => showInMainMenuDefault;
        internal set
        {
            if (showInMainMenuDefault == value) return;

            showInMainMenuDefault = value;
            RaisePropertyChanged(nameof(ShowInMainMenuDefault));
        }
    }

    [JsonIgnore]
    public bool IsAddon
    {
        get => isAddon;
        internal set
        {
            if (isAddon == value) return;

            isAddon = value;
            RaisePropertyChanged(nameof(IsAddon));
        }
    }

    [JsonIgnore]
    public string AddOnInfoUrl
    {
        get => addOnInfoUrl;
        internal set
        {
            if (string.Equals(addOnInfoUrl, value)) return;

            addOnInfoUrl = value;
            RaisePropertyChanged(nameof(AddOnInfoUrl));
        }
    }

    [JsonIgnore]
    public bool IsBeta
    {
        get => isBeta;
        internal set
        {
            if (isBeta == value) return;

            isBeta = value;
            RaisePropertyChanged(nameof(IsBeta));
        }
    }
}
