/*
 * Declares class-only attributes that attach metadata to plugin classes: certification, add-on,
 * beta and auto-enable markers, a dependency, author, description and a system-info provider name.
 * The first five are internal and the rest are public. Most carry their data in a field or
 * property set by the constructor.
 */
using SimHub;
using System;
using System.Windows;

namespace SimHub.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class CertifiedPluginAttribute : Attribute
    {
        /// <summary>
        /// SimHub is the only value, so CertificationLogo defaults to it.
        /// </summary>
        public enum Logos
        {
            SimHub,
        }

        public Logos CertificationLogo { get; set; }

        public bool EnableOtherAssemblies { get; set; }

        public bool AssemblyIsSimHub { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class AddOnPluginAttribute : Attribute
    {
        public string AddonInfoUrl { get; }

        /// <summary>
        /// The parameterless form leaves AddonInfoUrl null.
        /// </summary>
        public AddOnPluginAttribute()
        {
        }

        public AddOnPluginAttribute(string addonInfoUrl)
        {
            AddonInfoUrl = addonInfoUrl;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class BetaPluginAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class NoAutoEnablePluginAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class AutoEnablebyDefaultPluginAttribute : Attribute
    {
    }

    /// <summary>
    /// AllowMultiple keeps its default of false, so a class can declare only one dependency this
    /// way. Unlike the others, this attribute is not sealed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginDependsOnAttribute : Attribute
    {
        public Type Dependency { get; }

        public PluginDependsOnAttribute(Type dependency)
        {
            Dependency = dependency;
		}
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAuthorAttribute : Attribute
    {
        public PluginAuthorAttribute(string name)
        {
            this.name = name;
        }

        public string name;
    }

	/// <summary>
	/// Marked obsolete. PluginDescriptionAttribute below takes the same single description
	/// argument.
	/// </summary>
	[Obsolete]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginDescritionAttribute : Attribute
    {
        public PluginDescritionAttribute(string description)
        {
            this.description = description;
        }

        public string description;
    }
	
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PluginDescriptionAttribute : Attribute
	{
		public PluginDescriptionAttribute(string description)
		{
			this.description = description;
		}

		public string description;
	}

	[AttributeUsage(AttributeTargets.Class)]
    public sealed class SystemInfosProviderNameAttribute : Attribute
    {
        public SystemInfosProviderNameAttribute(string name)
        {
            this.name = name;
        }

        public string name;
    }
    
}
