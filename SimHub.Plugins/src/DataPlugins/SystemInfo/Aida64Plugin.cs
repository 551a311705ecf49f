/*
 * Publishes sensor readings from the AIDA64 shared-memory block as SimHub properties. DataUpdate,
 * which SimHub calls repeatedly, starts a throttled background read. Connect copies the mapped
 * text, parses it as XML and passes five sensor groups to ReadValues. ReadValues turns each sensor
 * into a named value and hands it to SetPropertyValue, which registers each new name once and then
 * keeps its latest value in Values. Doc holds the last parsed document, and IsConnected depends
 * only on whether Doc is set.
 */
using GameReaderCommon;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using TaltaZa.WPF;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.SystemInfo
{
    [PluginAuthor("SimHub")]
    [SystemInfosProviderName("Aida64")]
    [CertifiedPlugin]
    public class Aida64Plugin : IPlugin, IDataPlugin, ISystemInfosPlugin, INotifyPropertyChanged, ISubPlugin
    {
        /// <summary>
        /// Latest value for each property name. The delegates registered in SetPropertyValue read
        /// from this map, so overwriting an entry changes what SimHub and the UI list show without
        /// registering the name again.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> Values;

        private PluginManager _PluginManager;
        private DateTime _LastRefresh;
        private XDocument _Doc;
        
        #region Implementation of INotifyPropertyChange

        public Aida64Plugin()
        {
            // The list is kept sorted by entry name through the key selector.
            AvailableProperties = new HybridSortedObservableCollection<SystemInfoEntry> { KeySelector = i => i.Name };
            Values = new Dictionary<string, object>();
            ValueCache = new ConcurrentDictionary<string, object>();
            // Starts empty, so the first successful open always allocates a buffer the size of the
            // mapped view.
            data = new byte[0];
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Connection is judged by the last read. A successful parse leaves Doc set, while a
        /// missing map or four failed parses clears it.
        /// </summary>
        public bool IsConnected { get { return Doc != null; } } 

        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var handler = this.PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
        #endregion

        public string Name
        {
            get
            {
                return "Aida64";
            }
        }

        public HybridSortedObservableCollection<SystemInfoEntry> AvailableProperties { get; }

        public void NotifyChange()
        {
            // Entries refresh on the UI dispatcher without waiting, so the background read task is
            // not blocked.
            Application.Current.Dispatcher.InvokeAsync(()=>
            {
                foreach (var item in AvailableProperties)
                {
                    item.NotifyChange();
                }
            });
        }

        public void SetPropertyValue(string name, Type pluginType, object value)
        {
            // A name is registered only the first time it is seen. The check covers both the map
            // and the UI list, so a name already present in either one is not added twice.
            if (!Values.ContainsKey(name) && !AvailableProperties.Any(i => i.Name == name))
            {
                Values[name] = value;
                // Invoke is synchronous, so the entry is already in the list when the delegate is
                // attached to SimHub.
                Application.Current.Dispatcher.Invoke(()=>AvailableProperties.Add(new SystemInfoEntry { Name = name, ValueProvider = ()=>Values[name] }));
                PluginManager.AttachDelegate(name, this.GetType(), () => Values[name]);
            }
            Values[name] = value;
        }

        public PluginManager PluginManager { get => _PluginManager; set { if (Object.Equals(_PluginManager, value)) return; _PluginManager = value;  RaisePropertyChanged(new PropertyChangedEventArgs(nameof(PluginManager))); } }
        public DateTime LastRefresh { get => _LastRefresh; set { if (DateTime.Equals(_LastRefresh, value)) return; _LastRefresh = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(LastRefresh))); } }
        /// <summary>
        /// Changing Doc also announces IsConnected, because that property is computed from Doc.
        /// </summary>
        public XDocument Doc { get => _Doc; private set { if (Object.Equals(_Doc, value)) return; _Doc = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsConnected))); RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Doc))); } }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            var now = DateTime.UtcNow;
            // While connected, a read is due 0.25 s after the last one. While disconnected, it
            // waits 5 s. For example, with the last refresh at t=0, a tick at t=0.3 reads only if
            // Doc is set, and a tick at t=5.1 reads either way.
            if ((Doc != null && LastRefresh.AddSeconds(0.25) < now) || (LastRefresh.AddSeconds(5) < now))
            {
                // Only one background read runs at a time. Ticks that arrive while a read is
                // running are skipped.
                if (task == null || task.IsCompleted)
                {
                    task = System.Threading.Tasks.Task.Run(() =>  
                    {
                        Connect();
                        // The time stored is the one captured before the read started, so the next
                        // interval is counted from the start of this read.
                        LastRefresh = now;
                    });
                }
            }
           
        }

        public void End(PluginManager pluginManager)
        {
        }

        public void Init(PluginManager pluginManager)
        {
            // This uses the PluginManager property rather than the parameter, so that property
            // must be assigned before Init is called. The synchronous first read means values
            // exist from startup.
            PluginManager.AttachDelegate("Aida64Connected", this.GetType(), () => Doc != null);
            Connect();
        }

        private void Connect()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                XDocument doc = null;
            
                using (var mmap = TaltaZa.Extensions.MemoryMappedFileExtensions.TryOpenIfExists("AIDA64_SensorValues"))
                {
                    // If no mapping by this name exists, the plugin counts as disconnected and
                    // nothing else is read.
                    if (mmap == null)
                    {
                        Doc = null;
                        return;
                    }
                    using (var view = mmap.CreateViewAccessor())
                    {
                        int tries = 0;
                        // A failed read or parse is retried, up to four attempts in total, 1 ms
                        // apart. If every attempt fails, doc stays null and Doc is cleared below.
                        while (doc == null && tries < 4)
                        {
                            try
                            {
                                sb.Clear();
                                sb.Append("<AIDA64>");
                                // The buffer is reused between reads and reallocated only when the
                                // view's capacity changes.
                                if (data.Length != view.Capacity)
                                {
                                    data = new byte[view.Capacity];
                                }
                                view.ReadArray(0, data, 0, (int)view.Capacity);
                                // Only the bytes before the first zero byte are decoded as ASCII.
                                // The text is wrapped in an AIDA64 element so that it parses under
                                // a single root.
                                sb = sb.Append(Encoding.ASCII.GetString(data.TakeWhile(i => i != 0).ToArray()));
                                sb = sb.Append("</AIDA64>");
                                doc = XDocument.Parse(sb.ToString());
                            }
                            catch 
                            {
                                tries++;
                                System.Threading.Thread.Sleep(1);                                
                            }
                        }
                    }
                    Doc = doc;
                    if (doc != null)
                    {
                        // Each group name is an element name searched anywhere in the document,
                        // and it also becomes the prefix of each key.
                        ReadValues(doc, "sys");
                        ReadValues(doc, "temp");
                        ReadValues(doc, "fan");
                        ReadValues(doc, "volt");
                        ReadValues(doc, "pwr");
                        NotifyChange();
                    }
                }
            }
            catch (Exception)
            {
               // Any other exception, including one thrown while reading values, marks the plugin
               // as disconnected.
               Doc = null;
            }
        }

        private void ReadValues(XDocument doc, string group)
        {
            foreach (var sys in doc.Descendants(group))
            {
                // The key joins group, id and label. For example, group "temp", id "X1" and label
                // "Core" give "temp.X1_Core". First() throws when a child element is missing, and
                // Connect's outer catch turns that into a disconnect.
                string key = $"{group}." + sys.Descendants("id").First().Value + "_" + sys.Descendants("label").First().Value;
                var valuestring = sys.Descendants("value").First().Value;
                // Values that parse under the current culture are stored as double. Anything else
                // is kept as the raw string.
                if (double.TryParse(valuestring, out double val))
                {
                    SetPropertyValue(key, GetType(), val);
                }
                else
                {
                    SetPropertyValue(key, GetType(), valuestring);
                }
            }
        }

        ConcurrentDictionary<string, object> ValueCache;
        private Task task;
        /// <summary>
        /// Byte buffer shared across reads, sized to the mapped view in Connect.
        /// </summary>
        private byte[] data;
    }
}
