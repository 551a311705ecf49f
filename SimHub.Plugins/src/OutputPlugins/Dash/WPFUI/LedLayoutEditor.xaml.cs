/*
 * Code-behind for a child window that edits the LedRangeCollection held in its DataContext. The
 * add buttons append RGB or non-RGB mappings. Export writes the collection as JSON to a .leds
 * file, and import reads one back into that same object. Save sets Ok and closes the window.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
	using System;
	using System.Windows;
	using MahApps.Metro.SimpleChildWindow;
	using TaltaZa;
	
	
	public partial class LedLayoutEditor : MahApps.Metro.SimpleChildWindow.ChildWindow {
		
		public LedLayoutEditor() {
			this.InitializeComponent();
			this.Scale();
		}
		
		/// <summary>
		/// Stays false unless the window was closed through the Save button.
		/// </summary>
		public bool Ok { get; set; }
		
		private void btnADDRGBMapping_Click(object sender, RoutedEventArgs e) {
			(this.DataContext as LedRangeCollection).Mappings.Add(new LedRangeMapping() {IsRGBMapping = true});
		}
		
		/// <summary>
		/// Mirrors the RGB button above but appends a mapping with IsRGBMapping false.
		/// </summary>
		private void btnADDTMMapping_Click(object sender, RoutedEventArgs e) {
			(this.DataContext as LedRangeCollection).Mappings.Add(new LedRangeMapping() {IsRGBMapping = false});
		}
		
		private void btnSave_Click(object sender, RoutedEventArgs e) {
			this.Ok = true;
			this.Close();
		}
		
		private void btnExport_Click(object sender, RoutedEventArgs e) {
			try {
				// Serialized before the dialog opens, so a serialization failure shows the same
				// message as a failed write.
				string text = (this.DataContext as LedRangeCollection).ToJson(false);
				System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
				saveFileDialog.Filter = "Led mapping (*.leds)|*.leds";
				// If the user cancels, nothing is written and no error is shown.
				if ((saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)) {
					System.IO.File.WriteAllText(saveFileDialog.FileName, text);
				}
			}
			catch (Exception exception) {
				System.Windows.MessageBox.Show("An error occured while saving mapping.");
				Logging.Current.ErrorFormat("Can\'t save led mapping : {0}", exception.ToString());
			}
		}
		
		private void btnImport_Click(object sender, RoutedEventArgs e) {
			try {
				System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
				openFileDialog.Filter = "Led mapping (*.leds)|*.leds";
				if ((openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)) {
					LedRangeCollection ledRangeCollection = JsonExtensions.FromJsonFile<LedRangeCollection>(openFileDialog.FileName);
					// The imported values are copied onto the existing DataContext object instead
					// of replacing it, so anything holding that object sees them. Mappings is
					// swapped as a whole collection.
					LedRangeCollection dataContext = (this.DataContext as LedRangeCollection);
					dataContext.Name = ledRangeCollection.Name;
					dataContext.IsIdle = ledRangeCollection.IsIdle;
					dataContext.IsInGame = ledRangeCollection.IsInGame;
					dataContext.GameRestriction = ledRangeCollection.GameRestriction;
					dataContext.Mappings = ledRangeCollection.Mappings;
				}
			}
			catch (Exception exception) {
				// Any failure in the dialog, the file read or the JSON parse ends here. The user
				// gets a generic message and the full exception goes to the log.
				System.Windows.MessageBox.Show("An error occured while loading mapping.");
				Logging.Current.ErrorFormat("Can\'t load led mapping : {0}", exception.ToString());
			}
		}
	}
}
