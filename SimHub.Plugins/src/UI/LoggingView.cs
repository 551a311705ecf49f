/*
 * A log viewer that renders log4net events from a LogContainer as formatted paragraphs in mainDoc.
 * On Loaded it replays the container's LastLogs and subscribes to its Logging event; on Unloaded
 * it unsubscribes, clears the document and removes its copy handler. Swapping ILogDispatcher
 * unsubscribes from the old container and reloads if the view is already loaded. Live events may
 * arrive on any thread and are posted to the UI dispatcher before they are appended. The view can
 * also pop out into its own window sharing the same container.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Linq;
using TaltaZa.WPF.Log;
using log4net.Core;
using System.Threading.Tasks;
using System.Windows.Media;
using System.ComponentModel;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Logique d'interaction pour LoggingView.xaml
    /// </summary>
    public partial class LoggingView : UserControl
    {
        /// <summary>
        /// The font is resolved from the application's own pack resources rather than from
        /// installed system fonts.
        /// </summary>
        FontFamily family = new FontFamily(new Uri("pack://application:,,,/"), "./#Cascadia Mono");
        SolidColorBrush textBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCDCDC"));

        /// <summary>
        /// The static callback only forwards to the instance method LogChanged.
        /// </summary>
        public static readonly DependencyProperty ILogDispatcherProperty = DependencyProperty.Register(nameof(ILogDispatcher), typeof(LogContainer), typeof(LoggingView), new PropertyMetadata(null, (d, e) => (d as LoggingView).LogChanged(d, e)));
        public LoggingView()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(Logging_Loaded);
            this.Unloaded += new RoutedEventHandler(Logging_UnLoaded);
            // One frozen brush is shared by every timestamp and message run; freezing makes it
            // read-only and cheaper to share.
            textBrush.Freeze();
        }

        public LogContainer ILogDispatcher
        {
            get
            {
                return (LogContainer)GetValue(LoggingView.ILogDispatcherProperty);
            }
            set
            {
                SetValue(LoggingView.ILogDispatcherProperty, value);
            }
        }

        private void LogChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Without unsubscribing, the old container would keep appending its events to this
            // view.
            if (e.OldValue is LogContainer oldContainer2)
            {
                oldContainer2.Logging -= this.LogDispatcherAppender_Logging;
            }
            // When not yet loaded nothing happens here, because Logging_Loaded calls LoadLogs
            // later.
            if (e.NewValue is LogContainer && this.IsLoaded)
            {
                LoadLogs();
            }
        }

        private void OnCopy(object sender, DataObjectEventArgs e)
        {
            // Cancels the default copy of formatted content and puts only the selection's plain
            // text on the clipboard.
            e.CancelCommand();
            // Any exception from clipboard access is swallowed, so a failed copy does nothing.
            try
            {
                Clipboard.SetText(sv.Selection.Text);
            }
            catch
            {
            }
        }

        private void Logging_UnLoaded(object sender, RoutedEventArgs e)
        {
            if(ILogDispatcher != null)
            {
                ILogDispatcher.Logging -= new EventHandler<LoggingEvent>(LogDispatcherAppender_Logging);
            }
            // Frees the rendered paragraphs; the next LoadLogs rebuilds them from LastLogs.
            mainDoc.Blocks.Clear();
            DataObject.RemoveCopyingHandler(sv, new DataObjectCopyingEventHandler(OnCopy));
        }

        private void Logging_Loaded(object sender, RoutedEventArgs e)
        {
            LoadLogs();
        }
        private void LoadLogs()
        {
            DataObject.AddCopyingHandler(sv, new DataObjectCopyingEventHandler(OnCopy));
            mainDoc.Blocks.Clear();
            if (ILogDispatcher != null)
            {
                // Enumerates a list copy of LastLogs rather than the live sequence.
                foreach (var item in ILogDispatcher.LastLogs.ToList())
                {
                    AddEvent(item);
                }               
                // Removing before adding keeps exactly one subscription when LoadLogs runs more
                // than once, on repeated Loaded events or a container change.
                ILogDispatcher.Logging -= LogDispatcherAppender_Logging;
                ILogDispatcher.Logging += LogDispatcherAppender_Logging;
            }
            // UpdateLayout first measures the new content, so ScrollToEnd reaches the real bottom.
            this.ScrollViewer?.UpdateLayout();
            this.ScrollViewer?.ScrollToEnd();

        }
        private ScrollViewer scrollViewer;
        public ScrollViewer ScrollViewer
        {
            // Walks only the first-child chain of sv's visual tree until it finds a ScrollViewer;
            // if the chain ends first it returns null without caching, so a later call retries.
            get
            {
                if (this.scrollViewer == null)
                {
                    DependencyObject obj = sv;
                    do
                    {
                        if (VisualTreeHelper.GetChildrenCount(obj) > 0)
                            obj = VisualTreeHelper.GetChild(obj as Visual, 0);
                        else
                            return null;
                    } while (!(obj is ScrollViewer));
                    this.scrollViewer = obj as ScrollViewer;
                }
                return this.scrollViewer;
            }
        }
        
        private void AddEvent(LoggingEvent itm)
        {
            // The inner section's left margin of 150 plus a text indent of -150 makes a hanging
            // indent: the first line starts at 0, and wrapped lines start at 150.
            var padding = 150;
            var sectionNoIndent = new Section()
            {
                
                Margin = new Thickness(0, 0, 0, 0),

            };
            var sectionIndent = new Section()
            {
                Margin = new Thickness(padding, 0, 0, 0)
            };

            var msg = itm.RenderedMessage;
            var sDate = itm.TimeStamp.ToString("HH:mm:ss.fff") ?? "";
            
            // Padding to five characters aligns the message column, because log4net's standard
            // level names have at most five letters, for example INFO becomes " INFO  ".
            var content = " " + itm.Level.ToString().PadRight(5) + " ";
            // The level run is green for Info and lower levels, such as Debug, and orange for
            // anything above Info, such as Warn or Error.
            var para = new Paragraph(
                        new Span { 
                            FontFamily = family  ,
                            FontStyle = FontStyles.Normal,
                            FontWeight = FontWeights.Normal,
                            FontStretch = FontStretches.Normal,
                            FontSize = 12,
                            Foreground = textBrush,
                            Inlines =
                            {
                                new Run(sDate) { Foreground = textBrush },
                                new Run(content) { FontWeight = System.Windows.FontWeights.Bold , Foreground =  (itm.Level <= Level.Info) ? new SolidColorBrush(Colors.LightGreen): new SolidColorBrush(Colors.Orange) },
                                new Run(msg) { Foreground = textBrush },
                            }
                        })
            {
                LineHeight = 20,
                TextAlignment = TextAlignment.Left,
                Margin = new Thickness(0, 0, 0, 0),
                TextIndent = -padding,
            };

            sectionIndent.Blocks.Add(para);

            sectionNoIndent.Blocks.Add(sectionIndent);

            mainDoc.Blocks.Add(sectionNoIndent);
        }

        /// <summary>
        /// Task.Run keeps the raising thread from waiting, and InvokeAsync moves AddEvent onto the
        /// UI thread; the catch only covers scheduling, not failures inside AddEvent.
        /// </summary>
        private void LogDispatcherAppender_Logging(object sender, LoggingEvent e)
        {
            try
            {
                Task.Run(() =>
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        AddEvent(e);
                    });
                });
            }
            catch
            {
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the display; the container's LastLogs is untouched, so the next load
            // replays them.
            mainDoc.Blocks.Clear();
        }

        private void ButtonOpenLogs_Click(object sender, RoutedEventArgs e)
        {
            // The relative path is resolved against the process's current working directory.
            System.Diagnostics.Process.Start(@".\logs");
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(LoggingView), new PropertyMetadata(null));
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }
        private void NewWindow_Click(object sender, RoutedEventArgs e)
        {
            // The new window gets the same container, so both views receive live events, and it
            // starts at this view's current size.
            CreateWindow(ILogDispatcher, (int)this.ActualWidth, (int)this.ActualHeight,Title);
        }

        public static SHMetroWindow CreateWindow(LogContainer ILogDispatcher, int width, int height, string title)
        {
            var whatsNew = new SHMetroWindow();
            var view = new LoggingView();
            view.ILogDispatcher = ILogDispatcher;
            // The pop-out button is hidden in the new view, so a popped-out view cannot spawn
            // further windows.
            view.newwindow.Visibility = Visibility.Collapsed;
            whatsNew.Title = title ?? "System logs";
            view.Margin = new Thickness(10);
            whatsNew.Content = view;
            // Width and Height are set after Show, overriding any size the window had when first
            // shown.
            whatsNew.Show();
            whatsNew.Width = width;
            whatsNew.Height = height;
            return whatsNew;
        }
    }
}
