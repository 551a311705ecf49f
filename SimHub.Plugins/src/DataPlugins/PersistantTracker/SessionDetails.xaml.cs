/*
 * Code-behind for a session details view bound to a HistoryModel. Back clears the model's
 * SessionDetails, and the export button writes the selected session's laps to an Excel worksheet
 * and lets the user pick where to save it. Any exception during export is logged and reported with
 * a message box instead of propagating.
 */
using GameReaderCommon;
using Microsoft.Win32;
using OfficeOpenXml;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    /// <summary>
    /// Interaction logic for SessionDetails.xaml
    /// </summary>
    public partial class SessionDetails : UserControl
    {
        public SessionDetails()
        {
            InitializeComponent();
        }

        private void SHSection_BackClick(object sender, RoutedEventArgs e)
        {
            (DataContext as HistoryModel).SessionDetails = null;
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Export Excel
                SessionWrapper session = (DataContext as HistoryModel).SessionDetails;

                using (ExcelPackage package = new ExcelPackage())
                {
                    // The sheet is named after the session title.
                    var worksheet = package.Workbook.Worksheets.Add(session.Title);

                    worksheet.Cells[1, 1].Value = "Lap";
                    worksheet.Cells[1, 2].Value = "Lap time";
                    worksheet.Cells[1, 3].Value = "Min speed";
                    worksheet.Cells[1, 4].Value = "Max speed";
                    worksheet.Cells[1, 5].Value = "Avg speed";
                    worksheet.Cells[1, 6].Value = "End pos";
                    // Headers S1 to S20 fill columns 7 to 26, after the six fixed columns.
                    for (int i = 1; i <= 20; i++)
                    {
                        worksheet.Cells[1, 6 + i].Value = $"S{i}";
                    }
                    // Row 1 holds the headers, so lap data starts on row 2, one row per lap.
                    int row = 2;
                    foreach (LapWrapper lap in session.Laps)
                    {
                        worksheet.Cells[row, 1].Value = lap.Lap.LapNumber;

                        worksheet.Cells[row, 2].Value = lap.Lap.LapTime;
                        worksheet.Cells[row, 2].Style.Numberformat.Format = "hh:mm:ss.000";

                        worksheet.Cells[row, 3].Value = lap.Lap.MinSpeed;
                        worksheet.Cells[row, 3].Style.Numberformat.Format = "0.00";

                        worksheet.Cells[row, 4].Value = lap.Lap.MaxSpeed;
                        worksheet.Cells[row, 4].Style.Numberformat.Format = "0.00";

                        worksheet.Cells[row, 5].Value = lap.Lap.AvgSpeed;
                        worksheet.Cells[row, 5].Style.Numberformat.Format = "0.00";

                        worksheet.Cells[row, 6].Value = lap.Lap.EndPosition;

                        // Laps with sector details fill all 20 sector columns; the rest fall back
                        // to the three sector times in columns 7 to 9.
                        if (lap.Lap.SectorDetails?.Any() == true)
                        {
                            for (int i = 1; i <= 20; i++)
                            {
                                // For example, sector 3 goes to column 9.
                                worksheet.Cells[row, 6 + i].Value = lap.Lap.SectorDetails.GetSectorTime(i, false);
                                worksheet.Cells[row, 6 + i].Style.Numberformat.Format = "hh:mm:ss.000";
                            }
                        }
                        else
                        {
                            worksheet.Cells[row, 7].Value = lap.Lap.S1Time;
                            worksheet.Cells[row, 7].Style.Numberformat.Format = "hh:mm:ss.000";

                            worksheet.Cells[row, 8].Value = lap.Lap.S2Time;
                            worksheet.Cells[row, 8].Style.Numberformat.Format = "hh:mm:ss.000";

                            worksheet.Cells[row, 9].Value = lap.Lap.S3Time;
                            worksheet.Cells[row, 9].Style.Numberformat.Format = "hh:mm:ss.000";
                        }

                        row++;
                    }
                    // Only the first nine columns are auto-fitted, so the columns for sectors 4 to
                    // 20 keep their default width.
                    for (int i = 1; i <= 9; i++)
                        worksheet.Column(i).AutoFit();

                    var saveDialog = new SaveFileDialog
                    {
                        Filter = "Exel file (*.xlsx)|*.xlsx"
                    };

                    // If the dialog is cancelled nothing is written and the package is discarded
                    // when the using block ends.
                    if (saveDialog.ShowDialog() == true)
                    {
                        package.SaveAs(new System.IO.FileInfo(saveDialog.FileName));
                    }
                }
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
                MessageBox.Show("An error occured during export.");
                return;
            }
        }
    }
}
