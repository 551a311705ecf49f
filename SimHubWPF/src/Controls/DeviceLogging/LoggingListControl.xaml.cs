/*
 * Shows a live list of open communication log contexts and opens a log viewer window for any of
 * them. On load the list is rebuilt from CommLogContextRegistry.ActiveContexts and the control
 * subscribes to the registry's Created and Closed events. On unload it unsubscribes, so registry
 * changes reach it only while it is loaded. Both handlers go through the control's Dispatcher
 * before touching the bound collection. Each LogContextModel wraps one context, keyed by
 * ContextId, and owns at most one viewer window at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Styles;
using TaltaZa.Extensions;
using SimHub.Plugins;
using PropertyChanged;
using System.IO;
using SimHub.Plugins.UI;
using System.IO.Ports;

namespace SimHubWPF.Controls.DeviceLogging {
    /// <summary>
    /// Interaction logic for LoggingListControl.xaml
    /// </summary>
    public partial class LoggingListControl : UserControl{
        /// <summary>
        /// Backing store for Contexts. Its default is null, so the constructor assigns an empty
        /// collection before anything binds to it.
        /// </summary>
        public static readonly DependencyProperty ContextsProperty =
            DependencyProperty.Register("Contexts", typeof(ObservableCollection<LogContextModel>), typeof(LoggingListControl), new PropertyMetadata(null));

        public LoggingListControl() {
            InitializeComponent();

            Loaded += LoggingListControl_Loaded;
            Unloaded+= LoggingListControl_Unloaded;
            Contexts = new ObservableCollection<LogContextModel>();
        }

        private void LoggingListControl_Unloaded(object sender, RoutedEventArgs e) {
            CommLogContextRegistry.Created -= CommLogContextRegistry_Created;
            CommLogContextRegistry.Closed -= CommLogContextRegistry_Closed;
            
        }

        private void LoggingListControl_Loaded(object sender, RoutedEventArgs e) {

            // Rebuilds from the registry's current contexts on every load, because Created and
            // Closed are not observed while the control is unloaded.
            Contexts = new ObservableCollection<LogContextModel>(CommLogContextRegistry.ActiveContexts.Select(i => new LogContextModel(i)));
            CommLogContextRegistry.Created += CommLogContextRegistry_Created;
            CommLogContextRegistry.Closed += CommLogContextRegistry_Closed;
        }

        private void CommLogContextRegistry_Closed(CommLogContext context) {
            this.Dispatcher.InvokeAsync(() => {
                Contexts.RemoveAll(i => i.ContextId == context.ContextId);
            });
        }

        private void CommLogContextRegistry_Created(CommLogContext context) {
            this.Dispatcher.Invoke(() => {
                // Removing any entry with the same ContextId before adding keeps one row per
                // context if that id is reported again.
                Contexts.RemoveAll(i => i.ContextId == context.ContextId);
                Contexts.Add(new LogContextModel(context));
            });

        }

        public ObservableCollection<LogContextModel> Contexts {
            get { return (ObservableCollection<LogContextModel>)GetValue(ContextsProperty); }
            set { SetValue(ContextsProperty, value); }
        }
        private void OpenLog_Click(object sender, RoutedEventArgs e) {
            (sender as FrameworkElement).GetDataContext<LogContextModel>().Open();

        }
    }
    [AddINotifyPropertyChangedInterface]
    public class LogContextModel {
        /// <summary>
        /// A weak reference lets the model point at the context without keeping it alive.
        /// </summary>
        private WeakReference<CommLogContext> context;
        private System.Windows.Window loggingWindow;

        public LogContextModel(CommLogContext context) {
            this.context = new WeakReference<CommLogContext>(context);
            this.ContextId = context.ContextId;
            // Name is the folder that holds the log file, e.g. C:\logs\device\log.txt gives
            // device.
            Name = Path.GetFileName(Path.GetDirectoryName(context.LogFilePath));
            FilePath = context.LogFilePath;
        }

        public string Name { get; }
        public string FilePath { get; }
        public Guid ContextId { get;}

        public void Open() {
            if (loggingWindow != null) {
                loggingWindow.Show();
            }else {
                loggingWindow = new SHMetroWindow() {
                    Content = new FileLogViewerControl() {
                        FilePath = this.FilePath
                    },
                    Title = Name
                };
                loggingWindow.Closed += LoggingWindow_Closed;
                loggingWindow.Show();
            }
        }

        /// <summary>
        /// Clearing the field makes the next Open build a fresh window, since a closed WPF window
        /// cannot be shown again.
        /// </summary>
        private void LoggingWindow_Closed(object sender, EventArgs e) {
            loggingWindow = null;
        }
    }
}
