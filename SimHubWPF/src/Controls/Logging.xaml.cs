/*
 * Shows log4net events in a flow document. On load it replays LogDispatcherAppender.LastLogs and
 * then subscribes to the appender's Logging event; on unload it unsubscribes and clears the
 * document. Each event becomes one paragraph with the time, a coloured level and the message, and
 * live events are queued onto the UI thread before being added. Copy is intercepted so that the
 * clipboard gets plain text, and buttons clear the view, open the logs folder or show another
 * instance in its own window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using log4net;
using log4net.Core;
using TaltaZa.WPF.Log;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for Logging.xaml
    /// </summary>
    public partial class Logging
    {
        ScrollViewer scrollViewer;
        /// <summary>
        /// The pack URI with "./#" looks the font up in the application's own resources instead of
        /// the installed system fonts.
        /// </summary>
        FontFamily family = new FontFamily(new Uri("pack://application:,,,/"), "./#Cascadia Mono");

        SolidColorBrush textBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCDCDC"));

        public Logging()
        {
            InitializeComponent();
            Loaded += Logging_Loaded;
            Unloaded += Logging_UnLoaded;
            // Freezing makes the shared brush read-only, so every Run can reuse the same instance.
            textBrush.Freeze();
        }

        private void OnCopy(object sender, DataObjectEventArgs e)
        {
            // Cancel the command.
            e.CancelCommand();

            // The clipboard gets only the plain text of the selection, without the fonts and
            // colours of the runs.
            Clipboard.SetText(sv.Selection.Text);

        }

        void Logging_UnLoaded(object sender, RoutedEventArgs e)
        {
            LogDispatcherAppender.Logging -= LogDispatcherAppender_Logging;
            mainDoc.Blocks.Clear();
            DataObject.RemoveCopyingHandler(sv, OnCopy);
        }

        void Logging_Loaded(object sender, RoutedEventArgs e)
        {
            DataObject.AddCopyingHandler(sv, OnCopy);

            mainDoc.Blocks.Clear();
            // ToList takes a snapshot first, so entries added to LastLogs during the replay don't
            // disturb the loop.
            foreach (var event1 in LogDispatcherAppender.LastLogs.ToList())
            {
                AddEvent(event1);
            }
            LogDispatcherAppender.Logging += LogDispatcherAppender_Logging;
            //set scroll to end
            ScrollViewer.UpdateLayout();
            ScrollViewer.ScrollToEnd();

        }

        public ScrollViewer ScrollViewer
        {
            get
            {
                // The property finds the viewer by following only the first child at each level
                // below sv and caches it. If it reaches a node with no children, it returns null
                // without caching, so the search runs again on the next call.
                if (scrollViewer == null)
                {
                    DependencyObject res = sv;
                    while (!(res is ScrollViewer))
                    {
                        if (VisualTreeHelper.GetChildrenCount(res) > 0)
                            res = VisualTreeHelper.GetChild(res as Visual, 0);
                        else
                            return null;
                    }
                    scrollViewer = res as ScrollViewer;
                }
                return scrollViewer;
            }
        }

        private void AddEvent(LoggingEvent itm)
        {
            // With TextIndent set to -150 inside a section indented by 150, the first line starts
            // at the left edge, while wrapped lines line up 150 units in.
            int indent = 150;
            Section s0 = new Section { Margin = new Thickness(0, 0, 0, 0) };
            Section s1 = new Section { Margin = new Thickness(indent, 0, 0, 0) };
            string rawline = itm.RenderedMessage;
            var ts = itm.TimeStamp.ToString("HH:mm:ss.fff") ?? "";
            var level = $" {itm.Level.ToString().PadRight(5)} ";
            Paragraph p = new Paragraph(new Span
            {
                FontFamily = family,
                FontStyle = FontStyles.Normal,
                FontWeight = FontWeights.Normal,
                FontStretch = FontStretches.Normal,
                FontSize = 12,
                Foreground = textBrush,
                Inlines =
                {
                    new Run(ts){Foreground = textBrush},
                    new Run(level) { FontWeight = FontWeights.Bold,Foreground = itm.Level<=Level.Info?new SolidColorBrush(Colors.LightGreen): new SolidColorBrush(Colors.Orange) },
                    new Run(rawline){Foreground =textBrush}
                }
            })
            {
                LineHeight = 20,
                TextAlignment = TextAlignment.Left,
                Margin = new Thickness(0, 0, 0, 0),
                TextIndent = -indent,
            };
            s1.Blocks.Add(p);
            s0.Blocks.Add(s1);

            mainDoc.Blocks.Add(s0);
        }

        void LogDispatcherAppender_Logging(object sender, LoggingEvent e)
        {
            try
            {
                // InvokeAsync queues AddEvent on the control's UI thread without blocking the
                // thread that logged, and the empty catch keeps a failure here from reaching the
                // logging caller.
                Dispatcher.InvokeAsync(() => { AddEvent(e); });
            }
            catch { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            mainDoc.Blocks.Clear();
        }

        private void ButtonOpenLogs_Click(object sender, RoutedEventArgs e)
        {
            // The relative path is resolved against the process's current working directory.
            System.Diagnostics.Process.Start(".\\logs");
        }

        private void NewWindow_Click(object sender, RoutedEventArgs e)
        {
            var window = new SHMetroWindow();

            var f = new Logging();
            // The copy hides its own new-window button.
            f.newwindow.Visibility = Visibility.Hidden;
            window.Title = "System logs";
            f.Margin = new Thickness(10);
            window.Content = f;
            window.Show();
            // The size is copied from this control's rendered size after the window is shown.
            window.Width = ActualWidth;
            window.Height = ActualHeight;
        }
    }
}
