/*
 * Keeps the mapping between a Nextion HMI description and SimHub data: bindings, roles, click
 * actions and refresh delays in string-keyed dictionaries, plus hotspots and per-page settings.
 * FromFiles is the entry point: it reads the mapping JSON, attaches the HMIStruct from the struct
 * file, watches VirtualPages and selects the first page. Only the "Ex" dictionaries are written to
 * JSON; the plain ones are JsonIgnore. Each "Ex" getter prunes empty entries from the shared
 * dictionary before returning it. Pages is rebuilt on every enumeration and fills PagesMappings
 * lazily through GetPageMapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Nextion.Roles;
using SimHub.Plugins.Styles;
using NextionCommon.HMI;
using TaltaZa;

namespace NextionCommon.Mapping
{
	public class NextionMapping : INotifyPropertyChanged
	{
		private Dictionary<string, NextionBindingData> _bindings = new Dictionary<string, NextionBindingData>();

		private Dictionary<string, IRole> _roles = new Dictionary<string, IRole>();

		private Dictionary<string, string> _clickActions = new Dictionary<string, string>();

		private List<NextionHotspot> _hotSpots = new List<NextionHotspot>();

		private ObservableCollection<PageMapping> _pages = new ObservableCollection<PageMapping>();

		private Dictionary<string, int> _refreshdelays = new Dictionary<string, int>();

		private PageMapping _selectedPage;

		private ObservableCollection<VirtualPage> virtualPages = new ObservableCollection<VirtualPage>();

		/// <summary>
		/// Filled once by the static constructor, with one entry for each pair of role type and
		/// allowed component type.
		/// </summary>
		internal static List<RoleDefinition> RoleDefinitions = new List<RoleDefinition>();

		private static Resolver resolver;

		private HMIStruct _hmiStruct;

		private string _mappingFile;

		private string _structFile;

		public event PropertyChangedEventHandler PropertyChanged;

		[JsonIgnore]
		public Dictionary<string, NextionBindingData> Bindings
		{
			get
			{
				return _bindings;
			}
			// Also raises BindingsEx, since both properties expose the same dictionary and only
			// BindingsEx is serialized.
			set
			{
				if (!object.Equals(_bindings, value))
				{
					_bindings = value;
					OnPropertyChanged(nameof(BindingsEx));
					OnPropertyChanged(nameof(Bindings));
				}
			}
		}

		/// <summary>
		/// Serialized view of Bindings. Every read removes entries whose expression IsNone from the
		/// shared dictionary, so reading has a side effect and saved JSON omits them.
		/// </summary>
		public Dictionary<string, NextionBindingData> BindingsEx
		{
			get
			{
				// ToList snapshots the matches so the dictionary can be changed inside the loop
				// without breaking enumeration.
				foreach (KeyValuePair<string, NextionBindingData> item in Bindings.Where((KeyValuePair<string, NextionBindingData> j) => j.Value.IsNone).ToList())
				{
					Bindings.Remove(item.Key);
				}
				return Bindings;
			}
			// The comparison reads BindingsEx, so pruning runs first. Assigning through Bindings
			// already raises BindingsEx, so listeners see it twice.
			set
			{
				if (!object.Equals(BindingsEx, value))
				{
					Bindings = value;
					OnPropertyChanged(nameof(BindingsEx));
				}
			}
		}

		[JsonIgnore]
		public Dictionary<string, IRole> Roles
		{
			get
			{
				return _roles;
			}
			set
			{
				if (!object.Equals(_roles, value))
				{
					_roles = value;
					OnPropertyChanged(nameof(RolesEx));
					OnPropertyChanged(nameof(Roles));
				}
			}
		}

		/// <summary>
		/// Same pattern as BindingsEx: roles that are null are dropped on each read.
		/// </summary>
		public Dictionary<string, IRole> RolesEx
		{
			get
			{
				foreach (KeyValuePair<string, IRole> item in Roles.Where((KeyValuePair<string, IRole> j) => j.Value == null).ToList())
				{
					Roles.Remove(item.Key);
				}
				return Roles;
			}
			set
			{
				if (!object.Equals(RolesEx, value))
				{
					Roles = value;
					OnPropertyChanged(nameof(RolesEx));
				}
			}
		}

		[JsonIgnore]
		public Dictionary<string, string> ClickActions
		{
			get
			{
				return _clickActions;
			}
			set
			{
				if (!object.Equals(_clickActions, value))
				{
					_clickActions = value;
					OnPropertyChanged(nameof(ClickActionsEx));
					OnPropertyChanged(nameof(ClickActions));
				}
			}
		}

		/// <summary>
		/// Drops actions that are null or the literal "None", which is the first entry
		/// AvailableActions offers. Choosing "None" therefore removes the mapping instead of
		/// storing it.
		/// </summary>
		public Dictionary<string, string> ClickActionsEx
		{
			get
			{
				foreach (string item in ClickActions.Where((KeyValuePair<string, string> i) => i.Value == null || i.Value == "None").Select((KeyValuePair<string, string> i) => i.Key).ToList())
				{
					ClickActions.Remove(item);
				}
				return ClickActions;
			}
			set
			{
				if (!object.Equals(ClickActionsEx, value))
				{
					ClickActions = value;
					OnPropertyChanged(nameof(ClickActionsEx));
				}
			}
		}

		[JsonIgnore]
		public HMIStruct HMIStruct
		{
			get
			{
				return _hmiStruct;
			}
			set
			{
				if (!object.Equals(_hmiStruct, value))
				{
					_hmiStruct = value;
					OnPropertyChanged(nameof(HMIStruct));
				}
			}
		}

		public List<NextionHotspot> HotSpots
		{
			get
			{
				return _hotSpots;
			}
			set
			{
				if (!object.Equals(_hotSpots, value))
				{
					_hotSpots = value;
					OnPropertyChanged(nameof(HotSpots));
				}
			}
		}

		/// <summary>
		/// Snapshot of non-hidden generated event names, sorted by name.
		/// </summary>
		[JsonIgnore]
		public IEnumerable<string> AvailableEvents => PluginManager.Instance.GeneratedEvents
			.Where((KeyValuePair<string, PluginEvent> i) => !i.Value.Hidden)
			.ToList()
			.Select((KeyValuePair<string, PluginEvent> i) => i.Key)
			.OrderBy((string i) => i);

		/// <summary>
		/// Rebuilt on each enumeration. It yields the fixed navigation entries, then a "goto:"
		/// entry per page, for example "goto:Main" for a page named Main. Last come generated
		/// action keys in key order, skipping those that start with "NextionTemplateParser".
		/// Enumerating Pages here can add entries to PagesMappings.
		/// </summary>
		[JsonIgnore]
		public IEnumerable<string> AvailableActions
		{
			get
			{
				yield return "None";
				yield return "nextpage";
				yield return "previouspage";
				yield return "back";
				foreach (PageMapping page in Pages)
				{
					yield return "goto:" + page.PageName;
				}
				foreach (KeyValuePair<string, GeneratedAction> item in from i in PluginManager.Instance.GeneratedActions.ToList()
					orderby i.Key
					select i)
				{
					if (!item.Key.StartsWith("NextionTemplateParser"))
					{
						yield return item.Key;
					}
				}
			}
		}

		[JsonIgnore]
		public string MappingFile
		{
			get
			{
				return _mappingFile;
			}
			set
			{
				if (!string.Equals(_mappingFile, value, StringComparison.Ordinal))
				{
					_mappingFile = value;
					OnPropertyChanged(nameof(MappingFile));
				}
			}
		}

		/// <summary>
		/// Yields one mapping per HMI page, then one per virtual page. HMIStruct must be set first.
		/// The setter discards its value: each get returns a new iterator, so assigning anything
		/// only raises PropertyChanged for Pages.
		/// </summary>
		[JsonIgnore]
		public IEnumerable<PageMapping> Pages
		{
			get
			{
				foreach (HMIPage page in HMIStruct.Pages)
				{
					yield return GetPageMapping(page.Name, virt: false);
				}
				foreach (VirtualPage virtualPage in VirtualPages)
				{
					yield return GetPageMapping(virtualPage.PageName, virt: true);
				}
			}
			set
			{
				if (!object.Equals(Pages, value))
				{
					OnPropertyChanged(nameof(Pages));
				}
			}
		}

		/// <summary>
		/// Serialized page settings. GetPageMapping adds to this collection, and nothing in this
		/// class removes entries.
		/// </summary>
		public ObservableCollection<PageMapping> PagesMappings
		{
			get
			{
				return _pages;
			}
			set
			{
				if (!object.Equals(_pages, value))
				{
					_pages = value;
					OnPropertyChanged(nameof(PagesMappings));
				}
			}
		}

		[JsonIgnore]
		public Dictionary<string, int> RefreshDelays
		{
			get
			{
				return _refreshdelays;
			}
			set
			{
				if (!object.Equals(_refreshdelays, value))
				{
					_refreshdelays = value;
					OnPropertyChanged(nameof(RefreshDelaysEx));
					OnPropertyChanged(nameof(RefreshDelays));
				}
			}
		}

		/// <summary>
		/// Delays of zero or less are pruned on read, so they never reach the saved file.
		/// </summary>
		public Dictionary<string, int> RefreshDelaysEx
		{
			get
			{
				foreach (string item in RefreshDelays.Where((KeyValuePair<string, int> i) => i.Value <= 0).Select((KeyValuePair<string, int> i) => i.Key).ToList())
				{
					RefreshDelays.Remove(item);
				}
				return RefreshDelays;
			}
			set
			{
				if (!object.Equals(RefreshDelaysEx, value))
				{
					RefreshDelays = value;
					OnPropertyChanged(nameof(RefreshDelaysEx));
				}
			}
		}

		[JsonIgnore]
		public PageMapping SelectedPage
		{
			get
			{
				return _selectedPage;
			}
			set
			{
				if (!object.Equals(_selectedPage, value))
				{
					_selectedPage = value;
					OnPropertyChanged(nameof(SelectedPage));
				}
			}
		}

		[JsonIgnore]
		public string StructFile
		{
			get
			{
				return _structFile;
			}
			// Set only by FromFiles.
			private set
			{
				if (!string.Equals(_structFile, value, StringComparison.Ordinal))
				{
					_structFile = value;
					OnPropertyChanged(nameof(StructFile));
				}
			}
		}

		public ObservableCollection<VirtualPage> VirtualPages
		{
			get
			{
				return virtualPages;
			}
			set
			{
				if (!object.Equals(virtualPages, value))
				{
					virtualPages = value;
					OnPropertyChanged(nameof(VirtualPages));
				}
			}
		}

		/// <summary>
		/// Creates one instance of each IRole type found by the resolver to read its title and
		/// AllowedTypes. Each type therefore needs a public parameterless constructor. A role
		/// allowing two component types adds two RoleDefinitions.
		/// </summary>
		static NextionMapping()
		{
			resolver = PluginFinder.GetResolver(typeof(NextionMapping).FullName, typeof(IRole));
			foreach (Type plugin in resolver.GetPlugins())
			{
				IRole role = Activator.CreateInstance(plugin) as IRole;
				foreach (NextionComponentType allowedType in role.AllowedTypes)
				{
					RoleDefinitions.Add(new RoleDefinition
					{
						Title = role.GetTitle(),
						RoleType = plugin,
						NextionComponentType = allowedType
					});
				}
			}
		}

		/// <summary>
		/// If deserialization yields null, an empty mapping is used. Order matters: HMIStruct must
		/// be set before SelectedPage reads Pages. The handler is attached to the VirtualPages
		/// collection held at this point, so a collection assigned later is not watched.
		/// </summary>
		public static NextionMapping FromFiles(string structFile, string mappingFile)
		{
			NextionMapping nextionMapping = JsonExtensions.FromJsonFile<NextionMapping>(mappingFile) ?? new NextionMapping();
			nextionMapping.HMIStruct = HMIStruct.Fromfile(structFile);
			nextionMapping.MappingFile = mappingFile;
			nextionMapping.StructFile = structFile;
			nextionMapping.VirtualPages.CollectionChanged += nextionMapping.VirtualPages_CollectionChanged;
			// FirstOrDefault stops after the first yielded page, so only that page's mapping is
			// created here. The result is null when there are no pages.
			nextionMapping.SelectedPage = nextionMapping.Pages.FirstOrDefault();
			return nextionMapping;
		}

		public void Save()
		{
			this.ToJsonFile(MappingFile, false);
		}

		/// <summary>
		/// Matches by exact name. A missing page gets a new mapping with InGame and Idle enabled,
		/// which is added to PagesMappings. Template and IsVirtual are set on every call so
		/// mappings loaded from JSON get them too. A virtual page named like an HMI page shares its
		/// mapping, and IsVirtual follows the most recent call.
		/// </summary>
		private PageMapping GetPageMapping(string pageName, bool virt)
		{
			PageMapping pageMapping = PagesMappings.FirstOrDefault((PageMapping i) => i.PageName == pageName);
			if (pageMapping == null)
			{
				pageMapping = new PageMapping
				{
					PageName = pageName,
					InGame = true,
					Idle = true,
					Template = this
				};
				PagesMappings.Add(pageMapping);
			}
			pageMapping.Template = this;
			pageMapping.IsVirtual = virt;
			return pageMapping;
		}

		/// <summary>
		/// Raises a Pages change so views re-enumerate the page list.
		/// </summary>
		private void VirtualPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Pages = null;
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
