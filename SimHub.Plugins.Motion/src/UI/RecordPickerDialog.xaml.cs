using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using SimHub.Plugins.FileDialogs;
using SimHub.Plugins.Motion.Binary.Serializer;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.UI.Configuration;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using TaltaZa;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Interaction logic for RecordPickerDialog.xaml
    /// </summary>
    public partial class RecordPickerDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty SelectedRecordProperty =
            DependencyProperty.Register("SelectedRecord", typeof(Record), typeof(RecordPickerDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty RecordsProperty =
            DependencyProperty.Register("Records", typeof(ObservableCollection<Record>), typeof(RecordPickerDialog), new PropertyMetadata(null));

        public RecordPickerDialog()
        {
            InitializeComponent();
            ShowCancel = true;
            var game = PluginManager.Instance.GameName;
            // The path is relative, so it resolves against the process's current working
            // directory.
            var outputDir = $@"PluginsData\MotionRecords\{game}";
            ObservableCollection<Record> records = new ObservableCollection<Record>();
            // If the folder is missing, Records becomes an empty collection rather than null.
            if (Directory.Exists(outputDir))
            {
                var folders2 = Directory.GetDirectories(outputDir);

                foreach (var folder2 in folders2)
                {
                    var folders1 = Directory.GetDirectories(folder2);

                    foreach (var folder1 in folders1)
                    {
                        var files = FileOP.GetFilesWithExtension(folder1, ".dat");
                        foreach (var file in files)
                        {
                            // The using declaration disposes each deserializer at the end of its
                            // loop pass, once its metadata has been read.
                            using var deserializer = new CompactBinaryDeserializer<MotionInputData, SessionRecord>(file);

                            records.Add(new Record()
                            {
                                FileName = file,
                                SessionRecord = deserializer.MetaData,
                                Kept = File.Exists(file + ".keep")
                            });
                        }
                    }
                }
            }

            // Sorts by the CreatedAt value from each file's metadata, newest first.
            Records = new ObservableCollection<Record>(records.OrderByDescending(i => i.SessionRecord.CreatedAt));

        }

        private void LoadRecord_click(object sender, RoutedEventArgs e)
        {
            // The record comes from the DataContext of the clicked row's button.
            var Record = (sender as FrameworkElement).GetDataContext<Record>();

            SelectedRecord = Record;
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        public Record SelectedRecord
        {
            get => (Record)GetValue(SelectedRecordProperty);
            set => SetValue(SelectedRecordProperty, value);
        }

        public ObservableCollection<Record> Records
        {
            get => (ObservableCollection<Record>)GetValue(RecordsProperty);
            set => SetValue(RecordsProperty, value);
        }

    }
}
