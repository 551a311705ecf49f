/*
 * Loads an Arduino sketch in which some lines end with a `//{json}` comment describing a
 * configurable entry, shows those entries in filterable groups, and writes the sketch back with
 * each entry rendered as a `#define` followed by its JSON metadata. Entry conditions are NCalc
 * expressions whose parameters resolve to other entries' values; they set each entry's IsEnabled
 * and decide whether an autodefine line is commented out. TemplateContent, in file order, and
 * TemplateContentDict, keyed by entry name, are built once by LoadSketch and shared by every other
 * step. The suspendUpdates flag mutes Entry_PropertyChanged during bulk edits. Uploading saves
 * settings, validates, exports the sketch, compiles it with arduino-builder into a temporary
 * folder, checks the hex size and flashes it with avrdude, while presets capture values, port,
 * board and custom USB name for profiles, the last session and the upload history.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using NCalc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using static TemplateFiller.PinoutControls.BoardExtensions;
using TemplateFiller.Utilities;
using static TemplateFiller.Utilities.ArduinoBoards;
using TaltaZa.Extensions;
using TaltaZa;
using TaltaZa.Serial;
using TemplateFiller.PinoutControls;
using System.ComponentModel;

namespace TemplateFiller
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// One FileLine per sketch line, in file order; entry is non-null only where the line's
        /// JSON comment parsed with a Name. SaveSketch regenerates the whole file from this list,
        /// so its order is the output order.
        /// </summary>
        List<FileLine> TemplateContent { get; set; }
        /// <summary>
        /// Last port snapshot; DetectTimer_Tick compares its port names against a fresh scan to
        /// decide whether the combo box needs new items.
        /// </summary>
        private List<SerialPortDescription> ports;
        private DispatcherTimer detectTimer;
        /// <summary>
        /// While true, Entry_PropertyChanged skips UpdateEnabled and the preview refresh;
        /// ApplyValues and SaveSketch set it because they change many Values in a row.
        /// </summary>
        private bool suspendUpdates = false;
        /// <summary>
        /// Kept in a field, like buildProcess, so cancelbutton_Click can kill the running tool.
        /// </summary>
        private Process uploadProcess;
        private Process buildProcess;
        /// <summary>
        /// Most recent port-polling task; OnClosing waits on it. Each tick replaces it, so only the
        /// latest task is tracked.
        /// </summary>
        private Task detectTask;
        /// <summary>
        /// One-shot debounce for the filter box: TextBox_TextChanged restarts it and its tick stops
        /// it after one refresh.
        /// </summary>
        private DispatcherTimer filterTimer;

        private void LoadSettings()
        {
            Settings = SettingsHelpers.LoadSettings();
        }

        private void SaveSettings()
        {
            // Every save also snapshots the current UI as LastPreset, which MainWindow_Loaded
            // offers to restore at the next start.
            Settings.LastPreset = CurrentSettingsToPreset();
            SettingsHelpers.SaveSettings(Settings);
        }

        /// <summary>
        /// Keeps the preset being uploaded, newest first, as an automatic backup profile: a copy,
        /// so that it keeps the values of this upload.
        /// </summary>
        private void UpdateUploadHistory()
        {
            // SaveSettings persists the list right away, and it also refreshes LastPreset from the
            // same state.
            Settings.RecentUploads.Insert(0, CurrentSettingsToPreset().JsonClone());
            SaveSettings();
        }

        /// <summary>
        /// Path of the loaded sketch. SaveSketch overwrites this same file and the compile step
        /// passes it to arduino-builder.
        /// </summary>
        private string filename = null;
        public MainWindow()
        {
            LoadSettings(); // load settings first
            // The Loaded handler runs after the constructor has finished, so by then the sketch is
            // parsed and CurrentSettingsToPreset sees its default values.
            Loaded += MainWindow_Loaded;
            InitializeComponent();

            TemplateContent = new List<FileLine>();
            // Initial port list, which is also the baseline for change detection in
            // DetectTimer_Tick.
            ports = SerialPortDescriptionHelper.GetSerialPorts();
            Comport.ItemsSource = ports;
            detectTimer = new DispatcherTimer();
            detectTimer.Interval = TimeSpan.FromSeconds(0.5);
            detectTimer.Tick += DetectTimer_Tick;
            detectTimer.Start();
            filterTimer = new DispatcherTimer();
            filterTimer.Interval = TimeSpan.FromSeconds(0.2);
            filterTimer.Tick += filterTimer_Tick;

            // Selecting the first board gives CurrentSettingsToPreset a board name for the preset
            // title and gives the preview a control to update.
            Boards.ItemsSource = ArduinoBoards.GetBoards();
            Boards.SelectedIndex = 0;
            // The progress overlay and its OK button stay hidden until an upload, download or
            // firmware write starts.
            okbutton.Visibility = Visibility.Collapsed;
            wait.Visibility = Visibility.Collapsed;

            // The sketch is looked up in a subfolder of the working directory first, then in the
            // working directory itself, and only then chosen by the user; cancelling the dialog
            // shuts the application down.
            if (File.Exists(@".\DisplayClientV2\DisplayClientV2.ino"))
            {
                filename = @".\DisplayClientV2\DisplayClientV2.ino";
                LoadSketch();
            }
            else if (File.Exists(@".\DisplayClientV2.ino"))
            {
                filename = @".\DisplayClientV2.ino";
                LoadSketch();

            }
            else
            {
                var openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Sketch File (*.ino)|*.ino";
                openFileDialog.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (openFileDialog.ShowDialog() == true)
                {
                    filename = openFileDialog.FileName;
                    LoadSketch();
                }
                else
                {
                    Application.Current.Shutdown();
                }
            }


        }

        /// <summary>
        /// Stopping after a single refresh makes the timer fire once per burst of typing, 0.2 s
        /// after the last keystroke.
        /// </summary>
        private void filterTimer_Tick(object sender, EventArgs e)
        {
            RefreshGroups();
            filterTimer.Stop();
        }

        /// <summary>
        /// Compares the preset saved at last close with the values just loaded from the sketch; the
        /// dialog only appears when they differ, and LoadPreset runs unless the user chooses
        /// fromScratch.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.LastPreset != null)
            {
                var currentPreset = CurrentSettingsToPreset();
                if (!PresetV2.ArePresetsEquals(Settings.LastPreset, currentPreset))
                {
                    var restoreLastPreset = new RestoreLastPreset();
                    restoreLastPreset.Owner = this;
                    restoreLastPreset.ShowDialog();
                    if (!restoreLastPreset.fromScratch)
                        LoadPreset(Settings.LastPreset);
                }
            }
        }

        /// <summary>
        /// Settings, including LastPreset, are saved first; the port timer is then disabled and any
        /// scan still running is waited on before the window closes.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();
            detectTimer.IsEnabled = false;
            detectTask?.Wait();
            base.OnClosing(e);
        }

        /// <summary>
        /// Runs the port scan on the thread pool every 0.5 s. Port names are joined with "|" for
        /// comparison, for example "COM3|COM4" against "COM3", and only a difference triggers a
        /// UI-thread update. The combo box receives a second fresh scan, while ports stores the one
        /// used for the comparison.
        /// </summary>
        private void DetectTimer_Tick(object sender, EventArgs e)
        {
            detectTask = Task.Run(() =>
            {
                var newports = SerialPortDescriptionHelper.GetSerialPorts();
                if (string.Join("|", ports.Select(i => i.PortName)) != string.Join("|", newports.Select(i => i.PortName)))
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        Comport.ItemsSource = SerialPortDescriptionHelper.GetSerialPorts();
                        ports = newports;
                    });
                }
            });
        }

        private void btnDefaults_Click(object sender, RoutedEventArgs e)
        {
            RestoreDefaults();
        }

        /// <summary>
        /// Resets every entry's Value to its DefaultValue and gives each uniqueid entry a new GUID,
        /// so the next export writes a different id string; Refreshdisplay then rebinds the view.
        /// </summary>
        private void RestoreDefaults()
        {
            foreach (var line in TemplateContent)
            {
                if (line.entry != null)
                {
                    line.entry.Value = line.entry.DefaultValue;
                }

                if (line.entry?.Type == "uniqueid")
                {
                    line.entry.UniqueId = Guid.NewGuid();
                }
            }

            Refreshdisplay();
        }


        /// <summary>
        /// A file whose text starts with "[" is read as a bare array of TemplateEntry values only;
        /// any other content is read as a PresetV2, which also carries port, board and custom-name
        /// settings. Refreshdisplay runs even when the dialog is cancelled.
        /// </summary>
        private void btnLoadProfile_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Profile Files (*.tfp)|*.tfp";
            if (openFileDialog.ShowDialog() == true)
            {
                var content = File.ReadAllText(openFileDialog.FileName);
                if (content.StartsWith("["))
                {
                    var entries = JsonConvert.DeserializeObject<List<TemplateEntry>>(content);
                    ApplyValues(entries);
                }
                else
                {
                    var preset = JsonConvert.DeserializeObject<PresetV2>(content);
                    LoadPreset(preset);
                }

            }
            Refreshdisplay();
        }

        /// <summary>
        /// Values are applied first; the saved port and board are then selected only if they appear
        /// in the current lists, otherwise the current selections stay unchanged.
        /// </summary>
        private void LoadPreset(PresetV2 preset)
        {
            ApplyValues(preset.Content);

            if (preset.SerialPort != null)
            {
                var portdescription = Comport.ItemsSource.Cast<SerialPortDescription>().FirstOrDefault(i=>i.PortName == preset.SerialPort);
                if (portdescription != null)
                {
                    Comport.SelectedItem = portdescription;
                }
            }

            if (preset.BoardId != null)
            {
                var board = Boards.ItemsSource.Cast<ArduinoBoard>().FirstOrDefault(i => i.Id == preset.BoardId);
                if (board != null)
                {
                    Boards.SelectedItem = board;
                }
            }

            cbUseCustomGamepadName.IsChecked = preset.UseCustomName;
            numPid.Value = preset.CustomPid;
            Refreshdisplay();
        }

        /// <summary>
        /// DataContext is detached during the bulk update and restored at the end, so bindings
        /// refresh once. Profile entries are matched by Name: names missing from the sketch are
        /// ignored and entries with a null Name are skipped. A UniqueId is copied only when it is
        /// not Guid.Empty, so a profile without ids keeps the current ones. UpdateEnabled runs once
        /// at the end, while suspendUpdates is still set.
        /// </summary>
        private void ApplyValues(List<TemplateEntry> profileValues)
        {
            var currentdc = DataContext;
            DataContext = null;
            // ToDictionary throws if two sketch entries share a Name; LoadSketch builds the same
            // kind of dictionary, so that would already fail at load.
            var dicttemplatecontent = TemplateContent.Where(i => i.entry != null).ToDictionary(i => i.entry.Name);

            suspendUpdates = true;
            foreach (var entry in profileValues.Where(i => i.Name != null))
            {
                var currentEntry = dicttemplatecontent.GetValueOrDefault(entry.Name, null);
                if (currentEntry != null)
                {
                    currentEntry.entry.Value = entry.Value;
                    if (entry.UniqueId != Guid.Empty)
                        currentEntry.entry.UniqueId = entry.UniqueId;
                }
            }
            UpdateEnabled();
            suspendUpdates = false;

            DataContext = currentdc;
        }

        private void btnSaveProfile_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Profile Files (*.tfp)|*.tfp";
            if (saveFileDialog.ShowDialog() == true)
            {
                var currentEntries = CurrentSettingsToPreset();
                // Writes a PresetV2 object, never a bare array, so reloading the file goes through
                // LoadPreset.
                File.WriteAllText(saveFileDialog.FileName, JsonConvert.SerializeObject(currentEntries, Formatting.Indented));
            }
        }

        /// <summary>
        /// Content holds the live entry objects rather than copies, which is why
        /// UpdateUploadHistory clones the preset. Autodefine entries are left out because their
        /// lines depend only on conditions and carry no user value.
        /// </summary>
        private PresetV2 CurrentSettingsToPreset()
        {
            var preset = new PresetV2
            {
                Content = TemplateContent.Where(i => i.entry != null && i.entry.Type != "autodefine").Select(i => i.entry).ToList(),
                UseCustomName = cbUseCustomGamepadName.IsChecked ?? false,
                CustomPid = numPid.Value ?? 0,
                SerialPort = (Comport.SelectedItem as SerialPortDescription)?.PortName,
                BoardId = (Boards.SelectedItem as ArduinoBoard)?.Id
            };

            // The title is the short date, then the time in 24-hour form, then " : " and the board
            // name, then "@" and the port name when a port is selected, for example "... 14:05 :
            // <board>@COM3".
            preset.Title = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm") + " : " + (Boards.SelectedItem as ArduinoBoard).Name +
                           (preset.SerialPort != null ? "@" + preset.SerialPort : string.Empty);
            return preset;
        }

        private void btnSaveSketch_Click(object sender, RoutedEventArgs e)
        {
            SaveSketch();
        }

        public ApplicationSettings Settings
        {
            get; private set;
        }

        /// <summary>
        /// Groups built by LoadSketch from the editable entries; RefreshGroups filters them into
        /// DataContext.
        /// </summary>
        public List<TemplateItemsGroup> TemplateGroups
        {
            get; private set;
        }

        /// <summary>
        /// Lookup from entry name to its line, used by Ex_EvaluateParameter to resolve condition
        /// parameters.
        /// </summary>
        public Dictionary<string, FileLine> TemplateContentDict
        {
            get; private set;
        }

        /// <summary>
        /// Returns false, after showing a message, when any value is missing or the export throws;
        /// callers stop on false. The file is written only after the whole text has been assembled,
        /// so a failure part way through leaves the old file untouched.
        /// </summary>
        private bool SaveSketch()
        {
            suspendUpdates = true;
            string prevgroup = null;
            string prevsubgroup = null;
            // Runs first so that IsEnabled flags and txtCustomName reflect the current values
            // before anything is exported.
            UpdateEnabled();
            foreach (var item in TemplateContent)
            {
                // Every entry except autodefine and uniqueid needs a non-blank value, even when
                // its condition has disabled it.
                if (item.entry != null && item.entry.Type != "autodefine" && item.entry.Type != "uniqueid" && string.IsNullOrWhiteSpace(item.entry.Value))
                {
                    MessageBox.Show($"Empty parameters for {item.entry.Group}:{item.entry.Title}", "Export Error");
                    suspendUpdates = false;
                    return false;
                }
            }

            try
            {
                var exportpath = filename;

                var sb = new StringBuilder();
                foreach (var item in TemplateContent)
                {
                    if (item.entry != null)
                    {
                        // Blank conditions are normalized to null on the live entry, so the
                        // autodefine branch below treats them as absent.
                        if (string.IsNullOrWhiteSpace(item.entry.Condition))
                        {
                            item.entry.Condition = null;
                        }

                        string define = null;

                        if (item.entry.Type == "autodefine")
                        {
                            // An autodefine line gets a `#define NAME` only when it has a
                            // condition, and it is commented out with "//" when the condition is
                            // false. Without a condition, define stays null and the line holds
                            // only padding and the JSON comment.
                            if (item.entry.Condition != null)
                            {
                                var evaluate = Evaluate(item);
                                if (!evaluate)
                                {
                                    sb.Append("//");
                                }

                                define = $"#define {item.entry.Name}";
                                sb.Append(define);
                            }
                        }
                        else if (item.entry.Type == "uniqueid")
                        {
                            // The GUID is written as a quoted string, for example `#define NAME
                            // "<guid>"`.
                            define = $"#define {item.entry.Name} \"{item.entry.UniqueId}\"";
                            sb.Append(define);
                        }
                        else
                        {
                            // The entry's Template is a format string with {0} for the value.
                            // Without one, the default is "#define NAME {0}", so Name LED_COUNT
                            // with Value "8" gives "#define LED_COUNT 8".
                            define = !string.IsNullOrWhiteSpace(item.entry.Template) ? item.entry.Template : "#define " + item.entry.Name + " {0}";
                            define = string.Format(define, item.entry.Value).TrimEnd();
                            sb.Append(define);
                        }

                        // Aligns the JSON comments within a group. Padding is the longest entry
                        // name in the group plus 11, minus the define's length, with at least 1
                        // space: a longest name of 12 and "#define LED_COUNT 8" (19 characters)
                        // give 12 + 11 - 19 = 4 spaces.
                        var maxlength = TemplateContent.Where(i => i.entry != null && i.entry.Group == item.entry.Group).Max(i => i.entry.Name.Length);
                        var paddingWidth = Math.Max(1, maxlength + 11 - (define?.Length ?? 0));
                        sb.Append(new string(' ', paddingWidth) + "//");

                        // Value is cleared while the metadata is serialized, so the JSON comment
                        // never stores the current value, and it is restored afterwards. The
                        // serialize, deserialize and JsonClone round trip gives a detached copy,
                        // so clearing its Group below leaves the live entry untouched. Setting
                        // Value can raise PropertyChanged, which suspendUpdates mutes here.
                        var valuebackup = item.entry.Value;
                        item.entry.Value = null;
                        var detachedEntry = (TemplateEntry)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(item.entry), typeof(TemplateEntry)).JsonClone();

                        // Group is written only on the first entry of a run and nulled on the
                        // following ones; GetFileLine fills a missing Group from the previous
                        // entry when the file is read back.
                        if (prevgroup == detachedEntry.Group)
                        {
                            detachedEntry.Group = null;
                            prevsubgroup = detachedEntry.SubGroup;
                        }
                        else
                        {
                            prevgroup = detachedEntry.Group;
                            prevsubgroup = null;
                        }

                        sb.AppendLine(JsonConvert.SerializeObject(detachedEntry));

                        item.entry.Value = valuebackup;
                    }
                    else
                    {
                        // Plain lines are copied through, minus trailing whitespace.
                        sb.AppendLine(item.Line.TrimEnd());
                    }
                }

                // Overwrites the loaded sketch in place rather than writing a separate export.
                using (var sw = new StreamWriter(exportpath, false))
                {
                    sw.Write(sb.ToString());
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"An error occured during sketch export {ex.ToString()}", "Export Error");
                suspendUpdates = false;
                return false;
            }
            suspendUpdates = false;
            return true;
        }

        /// <summary>
        /// Parameters are resolved through Ex_EvaluateParameter, and the result goes through
        /// Convert.ToBoolean, so a numeric result counts as true when it is non-zero. Exceptions
        /// are not caught here: UpdateEnabled and SaveSketch catch them, and in the upload handlers
        /// the outer catch does.
        /// </summary>
        private bool Evaluate(FileLine item)
        {
            var ex = new NCalc.Expression(item.entry.Condition);
            ex.EvaluateParameter += Ex_EvaluateParameter;
            var conditionFlag = Convert.ToBoolean(ex.Evaluate());
            return conditionFlag;
        }

        /// <summary>
        /// Names that match no entry are left without a result for NCalc to handle. Values are
        /// parsed with the invariant culture and AllowDecimalPoint only, so "1.5" becomes 1.5 but
        /// "-1" stays a string. For example, the condition "ENABLE_X &gt; 0" with ENABLE_X set to
        /// "1" compares 1.0 &gt; 0 and gives true.
        /// </summary>
        private void Ex_EvaluateParameter(string name, ParameterArgs args)
        {
            var entry = TemplateContentDict.GetValueOrDefault(name, null);
            if (entry != null)
            {
                args.HasResult = true;
                if (double.TryParse(entry.entry.Value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out double val))
                {
                    args.Result = val;
                }
                else
                {
                    args.Result = entry.entry.Value;
                }
            }
        }

        /// <summary>
        /// Must run only once per window, since it appends to TemplateContent. Entry change events
        /// are subscribed here so that edits recompute enabled states and the preview.
        /// </summary>
        private void LoadSketch()
        {
            string prevgroup = null;
            string prevsubgroup = null;
            var lines = File.ReadAllLines(filename);
            foreach (var l in lines)
            {
                var fl = new FileLine { Line = l };
                GetFileLine(ref prevgroup, ref prevsubgroup, l, fl);
                TemplateContent.Add(fl);
                if (fl.entry != null) fl.entry.PropertyChanged += Entry_PropertyChanged;
            }
            TemplateContentDict = TemplateContent.Where(i => i.entry != null).ToDictionary(i => i.entry.Name);
            // Autodefine and uniqueid entries are left out of the editable groups. GroupBy keeps
            // groups in the order each group first appears in the file.
            var list = TemplateContent.Where(i => i.entry != null).Select(i => i.entry).Where(i => i.Type != "autodefine" && i.Type != "uniqueid").GroupBy(i => i.Group).Select(i => new TemplateItemsGroup
            {
                Entries = i.ToList(),
                GroupName = i.Key
            }).ToList();

            // Optional resources sit in a GroupPictures folder next to the sketch: "<group>.jpg"
            // becomes the group image, and the first line of "<group>.txt" becomes HelpUrl, with a
            // blank line giving null. A missing .txt file is created empty, together with its
            // folder, so there is a file ready to edit.
            foreach (var group in list)
            {
                var picPath = new FileInfo(Path.Combine(Path.GetDirectoryName(filename), "GroupPictures", group.GroupName + ".jpg")).FullName;
                var urlPath = new FileInfo(Path.Combine(Path.GetDirectoryName(filename), "GroupPictures", group.GroupName + ".txt")).FullName;

                if (File.Exists(picPath))
                {
                    group.Image = new System.Windows.Media.Imaging.BitmapImage(new Uri(picPath));
                }

                if (File.Exists(urlPath))
                {
                    group.HelpUrl = File.ReadAllLines(urlPath).FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(group.HelpUrl))
                    {
                        group.HelpUrl = null;
                    }
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(urlPath));
                    File.CreateText(urlPath).Close();
                }
            }
            TemplateGroups = list;

            // RefreshGroups publishes the groups to the view and UpdateEnabled computes the
            // initial enabled flags from the defaults.
            RefreshGroups();
            UpdateEnabled();
        }

        /// <summary>
        /// The greedy pattern captures from the first "//{" to the last "}" on the line. Only JSON
        /// that parses with a non-null Name becomes an entry; anything else is left as a plain
        /// line. New entries start at their DefaultValue with a fresh GUID. A missing Group is
        /// inherited from the previous entry, and a change of group clears the sub group carried
        /// forward; both values are passed by ref across lines.
        /// </summary>
        private void GetFileLine(ref string prevgroup, ref string prevsubgroup, string l, FileLine fl)
        {
            var exp = "//({.*})";
            if (Regex.IsMatch(l, exp))
            {
                var entry = Regex.Match(l, exp).Groups[1].Value;
                try
                {
                    var deserialized = JsonConvert.DeserializeObject<TemplateEntry>(entry);
                    if (deserialized != null && deserialized.Name != null)
                    {
                        deserialized.Value = deserialized.DefaultValue;
                        deserialized.UniqueId = Guid.NewGuid();
                        fl.entry = deserialized;
                        fl.entry.Group = fl.entry.Group ?? prevgroup;
                        fl.entry.SubGroup = fl.entry.SubGroup ?? prevsubgroup;
                        if (prevgroup != fl.entry.Group)
                        {
                            prevgroup = fl.entry.Group;
                            prevsubgroup = null;
                        }
                    }
                }
                catch
                {
                    // Nothing to do, not a json control line.
                }
            }
        }

        /// <summary>
        /// Keeps a group when its name, or any entry name in it, matches the filter text.
        /// </summary>
        private void RefreshGroups()
        {
            DataContext = TemplateGroups.Where(i => FilterHelper.IsMatch(i.GroupName, txtFilter.Text) || i.Entries.Any(j => FilterHelper.IsMatch(j.Name, txtFilter.Text))).ToList();
        }

        /// <summary>
        /// Setting DataContext to null and back forces every binding to re-read its values. The
        /// preview receives one item per file line, including nulls for plain lines.
        /// </summary>
        public void Refreshdisplay()
        {
            var currentdc = DataContext;
            DataContext = null;
            DataContext = currentdc;

            var board = Boards.SelectedValue as ArduinoBoard;
            board?.PreviewControl?.Update(TemplateContent.Select(i => i.entry).ToList());
        }

        /// <summary>
        /// Only Value and Condition changes matter, because those are the inputs to condition
        /// evaluation and to the board preview.
        /// </summary>
        private void Entry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" || e.PropertyName == "Condition")
            {
                if (!suspendUpdates)
                {
                    UpdateEnabled();
                    var board = Boards.SelectedValue as ArduinoBoard;
                    board?.PreviewControl?.Update(TemplateContent.Select(i => i.entry).ToList());
                }
            }
        }

        /// <summary>
        /// Also mirrors the DEVICE_NAME entry into txtCustomName, which the upload later uses as
        /// the custom USB name. An empty condition means enabled, and a condition that fails to
        /// evaluate also leaves the entry enabled.
        /// </summary>
        public void UpdateEnabled()
        {
            foreach (var line in TemplateContent)
            {
                if (line.entry?.Name == "DEVICE_NAME")
                {
                    txtCustomName.Text = line.entry.Value;
                }

                if (line.entry != null)
                {
                    if (string.IsNullOrEmpty(line.entry.Condition))
                    {
                        line.entry.IsEnabled = true;
                    }
                    else
                    {
                        try
                        {
                            line.entry.IsEnabled = Evaluate(line);
                        }
                        catch
                        {
                            line.entry.IsEnabled = true;
                        }
                    }
                }
            }
        }

        private void btnOpenWithArduino_Click(object sender, RoutedEventArgs e)
        {
            OpenInIDE();
        }

        /// <summary>
        /// The IDE opens with the sketch file whether or not SaveSketch succeeded; errors starting
        /// the IDE are ignored.
        /// </summary>
        private void OpenInIDE()
        {
            try
            {
                SaveSketch();
                Process.Start(@".\ArduinoIDE\arduino-1.6.13\arduino.exe", filename);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Order matters: settings are saved, port and board are checked, the sketch is exported
        /// (and exported again if gamepad support gets enabled), the custom name is applied,
        /// history is recorded, then safety check, compile, size check and upload run. The finally
        /// block re-enables the window on every path.
        /// </summary>
        private async void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveSettings();

                if (!CheckSerialAndBoard(Comport, Boards))
                    return;

                if (!SaveSketch())
                    return;

                var selectedBoard = Boards.SelectedItem as ArduinoBoard;

                // Only a warning: the upload continues on a board without gamepad support.
                if (HasInputsEnabled() && !selectedBoard.HasGamepadSupport)
                {
                    MessageBox.Show(selectedBoard.Name + " does not support native gamepad/controller.\r\nGames won't see the inputs, only Simhub",
                        "Controller support",
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk
                        );
                }

                // Accepting sets ENABLE_MICRO_GAMEPAD and exports again, because the sketch was
                // already written before this question.
                if (HasInputsEnabled() && selectedBoard.HasGamepadSupport && !IsGamepadEnabled())
                {
                    if (MessageBox.Show("Sketch has been configured to use inputs (buttons, encoders ...), but you haven't enabled gamepad support,\r\nDo you want to enable it now ?",
                        "Controller support",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning
                        ) == MessageBoxResult.Yes)
                    {
                        EnableGamepad();

                        if (!SaveSketch())
                            return;
                    }
                }

                var selectedPortDescription = Comport.SelectedItem as SerialPortDescription;

                if (selectedBoard.AllowCustomUsbName && cbUseCustomGamepadName.IsChecked == true && string.IsNullOrWhiteSpace(txtCustomName.Text))
                {
                    MessageBox.Show("Please set a custom device name");
                    return;
                }

                bool usecustomName = selectedBoard.AllowCustomUsbName && cbUseCustomGamepadName.IsChecked == true;
                string customName = txtCustomName.Text?.Trim();
                // The PID is formatted as four-digit hex with a prefix, so 255 becomes "0x00FF";
                // the registry call receives the same digits without "0x".
                string customPid = "0x" + ((int)numPid.Value.Value).ToString("X").PadLeft(4, '0');
                if (usecustomName)
                {
                    WriteBoardsFile(usecustomName, customName, customPid);
                    LeonardoUtilities.UpdateRegistryName(customName, ((int)numPid.Value.Value).ToString("X").PadLeft(4, '0'));
                }

                // History is recorded before compiling, so a preset stays in the backups even if
                // the build or upload fails.
                UpdateUploadHistory();
                ResetProcessDisplay();

                lblStatus.Text = $"Some safety check first ...";

                // A true result from the device check aborts the upload; the callback shows each
                // check step in stepName.
                if (await CheckForKnwonDevices(selectedBoard, selectedPortDescription,
                    s =>
                    {
                        stepName.Text = s;
                    }))
                {
                    wait.Visibility = Visibility.Collapsed;
                    return;
                }

                lblStatus.Text = $"Compiling ...";
                stepName.Text = "Compiling ...";

                // Each upload builds in a new GUID-named temp folder. The hex is named after the
                // sketch file, so DisplayClientV2.ino gives DisplayClientV2.ino.hex.
                string builddir = Path.Combine(Path.GetTempPath(), "SimHub-" + Guid.NewGuid().ToString());
                string hexfile = Path.Combine(builddir, new FileInfo(filename).Name + ".hex");
                Directory.CreateDirectory(builddir);

                // The doubled braces produce literal {arduinobasedir}, {builddir} and {board}
                // placeholders, which the Replace calls below fill in. A custom USB name swaps the
                // board's own code for the "arduino:avr:custom32u" board id.
                StringBuilder sArgsBuild = new StringBuilder();
                sArgsBuild.Append($"-compile");
                sArgsBuild.Append($" -verbose");
                sArgsBuild.Append($" -logger=machine ");
                sArgsBuild.Append($" -hardware \"{{arduinobasedir}}hardware\" ");
                sArgsBuild.Append($" -tools \"{{arduinobasedir}}\\tools-builder\" ");
                sArgsBuild.Append($" -tools \"{{arduinobasedir}}hardware\\tools\\avr\" ");
                sArgsBuild.Append($" -built-in-libraries \"{{arduinobasedir}}libraries\" ");
                sArgsBuild.Append($" -fqbn={{board}} ");
                sArgsBuild.Append($" -ide-version=10613 ");
                sArgsBuild.Append($" -build-path \"{{builddir}}\" ");
                sArgsBuild.Append($" -warnings=null ");
                sArgsBuild.Append($" -prefs=build.warn_data_percentage=75 ");
                sArgsBuild.Append($" \"-prefs=runtime.tools.avrdude.path={{arduinobasedir}}hardware\\tools\\avr\" ");
                sArgsBuild.Append($" \"-prefs=runtime.tools.avr-gcc.path={{arduinobasedir}}hardware\\tools\\avr\" ");
                sArgsBuild.Append($" \"" + new FileInfo(filename).FullName + "\"");

                string buildArgs = sArgsBuild
                    .ToString()
                    .Replace("{arduinobasedir}", TemplateFiller.Utilities.ArduinoBoards.GetArduinoBaseDir())
                    .Replace("{builddir}", builddir)
                    .Replace("{board}",
                        usecustomName ?
                        "arduino:avr:custom32u" :
                        selectedBoard.Code
                    );

                // stdout and stderr both go to BuildProcess_OutputDataReceived. WaitForExit runs
                // on the thread pool so the UI keeps processing log and progress updates while the
                // await is pending.
                var buildProcessInfo = new ProcessStartInfo { FileName = new FileInfo(@".\ArduinoIDE\arduino-1.6.13\arduino-builder.exe").FullName };
                buildProcessInfo.UseShellExecute = false;
                buildProcessInfo.RedirectStandardOutput = true;
                buildProcessInfo.RedirectStandardError = true;
                buildProcessInfo.Arguments = buildArgs;
                buildProcessInfo.CreateNoWindow = true;
                buildProcess = Process.Start(buildProcessInfo);
                buildProcess.OutputDataReceived += BuildProcess_OutputDataReceived;
                buildProcess.ErrorDataReceived += BuildProcess_OutputDataReceived;
                buildProcess.BeginOutputReadLine();
                buildProcess.BeginErrorReadLine();
                await Task.Run(() =>
                {
                    buildProcess.WaitForExit();
                });

                if (buildProcess.ExitCode != 0)
                {
                    MessageBox.Show("Compilation failed.");
                    stepName.Text = "Compilation failed.";
                    return;
                }

                // HexFileSize derives the byte size from the hex lines, and the result is checked
                // against the board's MaxSize before anything is flashed.
                var hexfilesize = ArduinoBoards.HexFileSize(File.ReadAllLines(hexfile));
                if (hexfilesize > selectedBoard.MaxSize)
                {
                    MessageBox.Show("Sketch is too large for the target arduino, please disable some devices.");
                    stepName.Text = "Sketch is too large for the target arduino, please disable some devices.";
                    return;
                }

                lblStatus.Text = $"Uploading ...";
                stepName.Text = "Uploading ...";

                // "w" writes the compiled hex to the board's flash.
                var exitCode = await DoAvrDude(selectedBoard, selectedPortDescription, hexfile, "w");
                if (exitCode != 0)
                {
                    MessageBox.Show("Upload failed.");
                    return;
                }

                stepName.Text = "Upload successful";
                lblStatus.Text = "Upload successful";
            }
            catch (Exception ex)
            {
                // Any exception hides the overlay; FinishProcessDisplay still runs afterwards.
                MessageBox.Show(ex.ToString());
                wait.Visibility = Visibility.Collapsed;
            }
            finally
            {
                FinishProcessDisplay();
            }
        }

        /// <summary>
        /// Sets only the first entry named ENABLE_MICRO_GAMEPAD and does nothing if there is none;
        /// the caller exports again afterwards.
        /// </summary>
        private void EnableGamepad()
        {
            foreach (var line in TemplateContent)
            {
                if (line.entry != null && line.entry.Name == "ENABLE_MICRO_GAMEPAD")
                {
                    line.entry.Value = "1";
                    break;
                }
            }

            Refreshdisplay();
        }

        /// <summary>
        /// Evaluates the condition of the INCLUDE_GAMEPAD entry and returns false when the sketch
        /// has no such entry.
        /// </summary>
        private bool IsGamepadEnabled()
        {
            bool gamepadEnabled = false;
            foreach (var line in TemplateContent)
            {
                if (line.entry != null && line.entry.Name == "INCLUDE_GAMEPAD")
                {
                    if (Evaluate(line))
                        gamepadEnabled = true;
                    break;
                }
            }

            return gamepadEnabled;
        }

        /// <summary>
        /// True as soon as one entry marked IsInput has a condition that evaluates to true.
        /// </summary>
        private bool HasInputsEnabled()
        {
            bool hasInputs = false;
            foreach (var line in TemplateContent.Where(i => i.entry != null && i.entry.IsInput))
            {
                if (Evaluate(line))
                {
                    hasInputs = true;
                    break;
                }
            }

            return hasInputs;
        }

        /// <summary>
        /// Leaves wait visible so the log stays readable; okbutton_Click hides it.
        /// </summary>
        private void FinishProcessDisplay()
        {
            wait2.Visibility = Visibility.Hidden;
            mainContent.IsEnabled = true;
            okbutton.Visibility = Visibility.Visible;
            cancelbutton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Disables the main content and clears the previous log before a new operation starts;
        /// FinishProcessDisplay undoes this.
        /// </summary>
        private void ResetProcessDisplay()
        {
            mainContent.IsEnabled = false;
            wait2.Visibility = Visibility.Visible;
            rtb.Document.Blocks.Clear();
            okbutton.Visibility = Visibility.Collapsed;
            cancelbutton.Visibility = Visibility.Visible;
            wait.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ComProvider maps the selected port name to the port avrdude should use; an empty result
        /// returns 255 without starting the process. Action "w" writes flash from the Intel hex
        /// file and any other action reads flash into it; the board's programmer defaults to
        /// "arduino". Both progress bars are set to 100 once the process exits, whatever its exit
        /// code.
        /// </summary>
        public async Task<int> DoAvrDude(ArduinoBoard selectedBoard, SerialPortDescription selectedPortDescription, string hexfile, string action = "w")
        {
            var comport = selectedBoard.ComProvider(selectedPortDescription.PortName);
            if (string.IsNullOrEmpty(comport))
            {
                MessageBox.Show("Can't find arduino communication port.");
                return 255;
            }

            int exitCode = 0;

            StringBuilder sArgsUpload = new StringBuilder();
            sArgsUpload.Append($"-C\"{{arduinobasedir}}hardware\\tools\\avr/etc/avrdude.conf\" ");
            if (action == "w")
            {
                sArgsUpload.Append($"-v -V -p{{protocol}} -c{{programmer}} -P{{comport}} -b{{baudrate}} -D -Uflash:w:\"{{hexfile}}\":i " + selectedBoard.AdditionnalAvrDudeArgs);
            }
            else
            {
                sArgsUpload.Append($"-v -V -p{{protocol}} -c{{programmer}} -P{{comport}} -b{{baudrate}} -D -Uflash:r:\"{{hexfile}}\":i " + selectedBoard.AdditionnalAvrDudeArgs);
            }

            string uploadArgs = sArgsUpload
                .ToString()
                .Replace("{programmer}", selectedBoard.AvrDudeProgrammer ?? "arduino")
                .Replace("{protocol}", selectedBoard.AvrDudeProtocol)
                .Replace("{baudrate}", selectedBoard.UploadSpeed.ToString())
                .Replace("{comport}", comport)
                .Replace("{hexfile}", hexfile)
                .Replace("{action}", action)
                .Replace("{arduinobasedir}", TemplateFiller.Utilities.ArduinoBoards.GetArduinoBaseDir());

            var uploadProcessInfo = new ProcessStartInfo { FileName = new FileInfo(@".\ArduinoIDE\arduino-1.6.13\hardware\tools\avr\bin\avrdude.exe").FullName };
            uploadProcessInfo.WorkingDirectory = new FileInfo(@".\ArduinoIDE\arduino-1.6.13\hardware\tools\avr\bin\avrdude.exe").DirectoryName;
            uploadProcessInfo.Arguments = uploadArgs;
            uploadProcessInfo.UseShellExecute = false;
            uploadProcessInfo.RedirectStandardOutput = true;
            uploadProcessInfo.RedirectStandardError = true;
            uploadProcessInfo.CreateNoWindow = true;
            uploadProcess = Process.Start(uploadProcessInfo);
            uploadProcess.OutputDataReceived += uploadProcess_OutputDataReceived;
            uploadProcess.ErrorDataReceived += uploadProcess_OutputDataReceived;
            uploadProcess.BeginOutputReadLine();
            uploadProcess.BeginErrorReadLine();
            await Task.Run(() =>
            {
                uploadProcess.WaitForExit();
            });

            pbProgress.Value = 100;
            pbProgress2.Value = 100;
            exitCode = uploadProcess.ExitCode;
            return exitCode;
        }

        /// <summary>
        /// Events arrive on background threads, so each non-blank line is appended through the
        /// dispatcher.
        /// </summary>
        private void uploadProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null && !string.IsNullOrWhiteSpace(e.Data))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    rtb.SetValue(Block.LineHeightProperty, 10d);
                    rtb.AppendText(e.Data + "\r\n");
                    rtb.ScrollToEnd();
                });
            }
        }

        /// <summary>
        /// arduino-builder output is split on "|||". Progress lines have three parts, for example "
        /// [42.5]": the trimmed "[42.5]" drops its first character and then keeps length minus 2
        /// characters, leaving "42.5", and halving gives 21.25. Other lines with more than two
        /// parts use part 1 as a format string and part 2 as bracketed, space-separated,
        /// URL-escaped arguments, so "Using {0}" with "[a%20b]" gives "Using a b". Everything else
        /// is logged as it is.
        /// </summary>
        private void BuildProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                var data = e.Data.Split(new string[] { "|||" }, StringSplitOptions.None);
                if (data.Length == 3 && data[0].Trim() == "===info" && data[1].Trim().StartsWith("Progress"))
                {
                    try
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            pbProgress.Maximum = pbProgress2.Value = 100;
                            // Parse failures on a malformed progress value are swallowed, so the
                            // bar simply keeps its last value.
                            pbProgress2.Value = pbProgress.Value = double.Parse(data[2].Trim().Substring(1).Substring(0, data[2].Trim().Length - 2), System.Globalization.CultureInfo.InvariantCulture) / 2;
                        }, System.Windows.Threading.DispatcherPriority.Render);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        rtb.SetValue(Block.LineHeightProperty, 10d);
                        if (data.Length > 2)
                        {
                            rtb.AppendText(string.Format(data[1].Trim(), data[2].Trim().Trim('[', ']').Split(' ').Select(i => Uri.UnescapeDataString(i)).ToArray()) + "\r\n");
                        }
                        else
                        {
                            rtb.AppendText(e.Data + "\r\n");
                        }

                        rtb.ScrollToEnd();
                    });

                }
            }
        }

        private void okbutton_Click(object sender, RoutedEventArgs e)
        {
            wait.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Kills whichever tool is running; failures such as an already exited process are ignored.
        /// The awaiting handler then continues from WaitForExit.
        /// </summary>
        private void cancelbutton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                buildProcess?.Kill();
            }
            catch
            {
            }

            try
            {
                uploadProcess?.Kill();
            }
            catch
            {
            }

            wait.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Opens the property grid on the data item behind the clicked element.
        /// </summary>
        public void editClick(object sender, RoutedEventArgs e)
        {
            pg.SelectedObject = (sender as FrameworkElement).DataContext;
            pgContainer.Visibility = Visibility.Visible;
        }

        private void closepg(object sender, RoutedEventArgs e)
        {
            pgContainer.Visibility = Visibility.Collapsed;
        }

        private void Boards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var board = Boards.SelectedValue as ArduinoBoard;
            board?.PreviewControl?.Update(TemplateContent.Select(i => i.entry).ToList());
        }

        /// <summary>
        /// Prints a fresh instance of the selected board's preview type, created with its
        /// parameterless constructor and filled with the current entries. Because the grid is never
        /// shown on screen, Measure and Arrange must lay it out at A4 size, in device-independent
        /// units, before PrintVisual can render it.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var printDialog = new System.Windows.Controls.PrintDialog();
            var a4Size = new PageMediaSize(PageMediaSizeName.ISOA4);
            // create an instance of our board
            var boardclone = Activator.CreateInstance((Boards.SelectedValue as ArduinoBoard).PreviewControl.GetType()) as IBoard;
            boardclone.Update(TemplateContent.Select(i => i.entry).ToList());
            var boardHolder = (boardclone as UserControl);

            var grid = new Grid();
            grid.Children.Add(boardHolder);
            boardHolder.HorizontalAlignment = HorizontalAlignment.Center;
            boardHolder.Margin = new Thickness(10, 50, 10, 0);
            boardHolder.LayoutTransform = new ScaleTransform()
            {
                ScaleX = 0.75,
                ScaleY = 0.75,
                CenterX = 0.5,
                CenterY = 0.5
            };

            grid.Measure(new Size(a4Size.Width.Value, a4Size.Height.Value));
            grid.Arrange(new Rect(5, 5, a4Size.Width.Value, a4Size.Height.Value));

            printDialog.UserPageRangeEnabled = true;
            printDialog.PrintTicket.PageMediaSize = a4Size;
            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual(grid, "Simhub Wiring");
            }
        }

        private void btnRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            RestoreDefaults();
        }

        private void btnArduinoIde_Click(object sender, RoutedEventArgs e)
        {
            OpenInIDE();
        }

        /// <summary>
        /// The menu is rebuilt on each opening, newest first because UpdateUploadHistory inserts at
        /// index 0, and disabled when the list is empty. Each item captures its own preset for
        /// LoadPreset.
        /// </summary>
        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            muAutomaticbackupprofiles.Items.Clear();

            muAutomaticbackupprofiles.IsEnabled = Settings.RecentUploads.Count > 0;
            foreach (var preset in Settings.RecentUploads)
            {
                var item = new MenuItem()
                {
                    Header = preset.Title
                };
                item.Click += (s2, e2) =>
                {
                    LoadPreset(preset);
                };
                muAutomaticbackupprofiles.Items.Add(item);
            }
        }

        /// <summary>
        /// Restarting the timer on each keystroke delays filtering until typing pauses for 0.2 s.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            filterTimer.Stop();
            filterTimer.Start();
        }

        /// <summary>
        /// Opens the button's context menu on a normal click, placed at the button; marking the
        /// event handled stops it from bubbling further.
        /// </summary>
        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            var contextMenu = button.ContextMenu;
            contextMenu.PlacementTarget = button;
            contextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Reads the board's flash into a hex file. The suggested name is
        /// "yyyy_MM_dd__HH_mm__&lt;board id&gt;@&lt;port&gt;.hex", and the size of what was read is
        /// reported on success.
        /// </summary>
        private async void btnDumpfirmware_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveSettings();

                if (!CheckSerialAndBoard(Comport, Boards))
                    return;

                var selectedBoard = Boards.SelectedItem as ArduinoBoard;
                var selectedPortDescription = Comport.SelectedItem as SerialPortDescription;

                SaveFileDialog filedialog = new SaveFileDialog();
                filedialog.Filter = "HEX Files (*.hex)|*.hex";
                filedialog.FileName = DateTime.Now.ToString("yyyy_MM_dd") + "__" + DateTime.Now.ToString("HH_mm") + "__" + selectedBoard.Id + "@" + selectedPortDescription.PortName + ".hex";

                if (filedialog.ShowDialog() == true)
                {
                    ResetProcessDisplay();

                    lblStatus.Text = $"Downloading ...";
                    stepName.Text = "Downloading ...";

                    string hexfile = new FileInfo(filedialog.FileName).FullName;

                    var exitCode = await DoAvrDude(selectedBoard, selectedPortDescription, hexfile, "r");
                    if (exitCode != 0)
                    {
                        MessageBox.Show("Download failed.");
                        return;
                    }

                    var hexfilesize = ArduinoBoards.HexFileSize(File.ReadAllLines(hexfile));
                    stepName.Text = $"Download successful : {hexfilesize} bytes read to {filedialog.FileName}";
                    lblStatus.Text = "Download successful";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                wait.Visibility = Visibility.Collapsed;
            }
            finally
            {
                FinishProcessDisplay();
            }

        }

        /// <summary>
        /// Requires confirmation, then writes the chosen hex file to the board without compiling
        /// and reports the size written.
        /// </summary>
        private async void btnUploadfirmware_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Uploading the wrong firmware to the wrong board could brick it.",
                "Warning",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                return;

            try
            {
                SaveSettings();
                if (!CheckSerialAndBoard(Comport, Boards))
                    return;

                var selectedBoard = Boards.SelectedItem as ArduinoBoard;
                var selectedPortDescription = Comport.SelectedItem as SerialPortDescription;

                OpenFileDialog filedialog = new OpenFileDialog();
                filedialog.Filter = "HEX Files (*.hex)|*.hex";

                if (filedialog.ShowDialog() == true)
                {
                    ResetProcessDisplay();

                    lblStatus.Text = $"Uploading ...";
                    stepName.Text = "Uploading ...";

                    string hexfile = new FileInfo(filedialog.FileName).FullName;
                    var exitCode = await DoAvrDude(selectedBoard, selectedPortDescription, hexfile);
                    if (exitCode != 0)
                    {
                        MessageBox.Show("Upload failed.");
                        return;
                    }

                    var hexfilesize = ArduinoBoards.HexFileSize(File.ReadAllLines(hexfile));
                    stepName.Text = $"Upload successful : {hexfilesize} bytes wrote.";
                    lblStatus.Text = "Upload successful.";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());

                wait.Visibility = Visibility.Collapsed;
            }
            finally
            {
                FinishProcessDisplay();
            }
        }

        /// <summary>
        /// Opens the link through the shell; failures are ignored.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the group's HelpUrl, read from its GroupPictures .txt file in LoadSketch.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new System.Diagnostics.ProcessStartInfo(((sender as Hyperlink).DataContext as TemplateItemsGroup).HelpUrl) { UseShellExecute = true });
            e.Handled = true;
        }

        /// <summary>
        /// Opens the board-driver help page in the default browser.
        /// </summary>
        private void linkNotListedClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new System.Diagnostics.ProcessStartInfo("https://docs.example/wiki/Arduino--Setup#board-drivers") { UseShellExecute = true });
            e.Handled = true;
        }
        /// <summary>
        /// The driver alert is shown only when the selected port has both the IsCH340 and
        /// KnownDriverIncompatibility flags set.
        /// </summary>
        private void Comport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var portdescription = Comport.SelectedItem as SerialPortDescription;

            if (portdescription != null && portdescription.IsCH340 && portdescription.KnownDriverIncompatibility)
                ch340gAlert.Visibility = Visibility.Visible;
            else
                ch340gAlert.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the help page about that chip's driver issues; launch failures are ignored.
        /// </summary>
        private void FakeCH340G_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new System.Diagnostics.ProcessStartInfo("https://docs.example/wiki/Arduino---Counterfeit-Fake-CH340G-chips-driver-issues") { UseShellExecute = true });
            }
            catch { }
        }
    }
}
