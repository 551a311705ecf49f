/*
 * Lets the user choose, drop or delete a PNG picture that is stored in a descriptor's directory,
 * and exposes it for preview. PictureSelector is the UI part: its file dialog, drag-and-drop and
 * delete handlers all forward to the bound PictureWrapper. PictureWrapper owns the file found at
 * Descriptor.Directory combined with FileName. SetPicture rewrites that file from a source image,
 * and DeletePicture removes it. Both then call UpdatePreview, which drops the cached bitmap and
 * the quality analysis and raises change notifications, so bindings reload both lazily from disk.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;

    using Microsoft.Win32;

    using SimHub.Plugins.Styles;

    using TaltaZa;
    using TaltaZa.Extensions;
    using TaltaZa.PngQuantitizer;

    /// <summary>
    /// Interaction logic for PictureSelector.xaml
    /// </summary>
    public partial class PictureSelector : UserControl
    {
        public static readonly DependencyProperty PictureWrapperProperty =
            DependencyProperty.Register("PictureWrapper", typeof(PictureWrapper), typeof(PictureSelector));

        /// <summary>
        /// Preview width and height both default to 128 when the XAML does not set them.
        /// </summary>
        public static readonly DependencyProperty PicturePreviewWidthProperty =
            DependencyProperty.Register("PicturePreviewWidth", typeof(int), typeof(PictureSelector),
                                        new PropertyMetadata(128));

        public static readonly DependencyProperty PicturePreviewHeightProperty =
            DependencyProperty.Register("PicturePreviewHeight", typeof(int), typeof(PictureSelector),
                                        new PropertyMetadata(128));

        public PictureSelector()
        {
            InitializeComponent();
        }

        public PictureWrapper PictureWrapper
        {
            get => (PictureWrapper)GetValue(PictureWrapperProperty);
            set => SetValue(PictureWrapperProperty, value);
        }

        public int PicturePreviewWidth
        {
            get => (int)GetValue(PicturePreviewWidthProperty);
            set => SetValue(PicturePreviewWidthProperty, value);
        }

        public int PicturePreviewHeight
        {
            get => (int)GetValue(PicturePreviewHeightProperty);
            set => SetValue(PicturePreviewHeightProperty, value);
        }

        /// <summary>
        /// The filter limits the dialog to .png files. When the dialog is cancelled the picture is
        /// left as it is. Unlike the drop handler, this handler does not catch exceptions thrown by
        /// SetPicture.
        /// </summary>
        private void SelectThumbnail_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.DefaultExt = ".*";
            dlg.Filter = "PNG files|*.png";

            var result = dlg.ShowDialog();
            if (result == true)
            {
                var path = dlg.FileName;
                PictureWrapper.SetPicture(path);
            }
        }

        /// <summary>
        /// Both drag handlers show the copy effect only for file drops and mark the event as
        /// handled.
        /// </summary>
        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void Window_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // When the drop carries no file list, files is null. Indexing it then throws inside
            // the try and the error is logged. Only the first of several dropped files is used.
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];

            try
            {
                PictureWrapper.SetPicture(files[0]);
            }
            catch (Exception ex)
            {
                Logging.Current.Error(ex.ToString());
            }
        }

        /// <summary>
        /// The picture is deleted only when the user confirms with OK; any other answer leaves it
        /// in place.
        /// </summary>
        private async void DeleteThumbnail_Click(object sender, RoutedEventArgs e)
        {
            var result = await SHMessageBox.Show("Do you want to delete the picture ? This Operation can't be undone", "Delete picture",
                MessageBoxButton.OKCancel, MessageBoxImage.Warning);

            if(result == System.Windows.Forms.DialogResult.OK)
            {
                PictureWrapper.DeletePicture();
            }
        }
    }

    /// <summary>
    /// Wraps one picture file that belongs to a descriptor; FileName and FitSize are fixed when the
    /// wrapper is constructed.
    /// </summary>
    public class PictureWrapper : DescriptorItem
    {
        /// <summary>
        /// A weak reference lets the decoded bitmap be reclaimed when nothing else holds it, after
        /// which Picture decodes the file again.
        /// </summary>
        private WeakReference<BitmapImage> _cachedImage;

        /// <summary>
        /// A null value here covers three cases: not yet computed, file missing, or analysis
        /// failed. In each case the next read of ImageQualityResult runs the analysis again.
        /// </summary>
        private ImageQualityResult _ImageQualityResult;

        public PictureWrapper(DescriptorContent descriptor, string fileName, int fitSize) : base(descriptor)
        {
            FileName = fileName;
            FitSize = fitSize;
        }

        [Newtonsoft.Json.JsonIgnore]
        public ImageQualityResult ImageQualityResult
        {
            // Analyzes the stored file once and caches the result. It returns null without caching
            // when the file does not exist or when ImageQualityAnalyzer throws.
            get
            {
                if(_ImageQualityResult != null)
                {
                    return _ImageQualityResult;
                }
                try
                {
                    var targetfile = GetTargetfile();
                    if(System.IO.File.Exists(targetfile))
                    {
                        _ImageQualityResult = ImageQualityAnalyzer.Analyze(targetfile);
                    }
                }
                catch
                {
                    _ImageQualityResult = null;
                }
                return _ImageQualityResult;
            }
        }

        // PROPERTIES
        [Newtonsoft.Json.JsonIgnore]
        public BitmapImage Picture
        {
            get
            {
                // Reuses the bitmap while the weak reference still has a live target; otherwise it
                // reads and decodes the file again.
                if (_cachedImage?.TryGetTarget(out var p) ?? false)
                {
                    return p;
                }

                var targetfile = GetTargetfile();
                if (System.IO.File.Exists(targetfile))
                {
                    // The whole file is read into memory before decoding. A missing file returns
                    // null and caches nothing.
                    var result = System.IO.File.ReadAllBytes(targetfile).ByteToImage();
                    _cachedImage = new WeakReference<BitmapImage>(result);
                    return result;
                }
                return null;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string FileName { get; }

        [Newtonsoft.Json.JsonIgnore]
        public int FitSize { get; }

        // METHODS
        private string GetTargetfile()
        {
            // Path.Combine returns FileName alone when FileName is rooted.
            return System.IO.Path.Combine(Descriptor.Directory, FileName);
        }

        /// <summary>
        /// fileName is the source image, and the output always overwrites the target file. Nothing
        /// here catches exceptions from opening, processing or writing. The source goes through
        /// Images.FitImage with FitSize for both dimensions, then ImageToByte and OptimizetoPng.
        /// </summary>
        public void SetPicture(string fileName)
        {
            using (var stream = System.IO.File.OpenRead(fileName))
            {
                var result = Images.FitImage(FitSize, FitSize, stream, System.Drawing.Color.Transparent).ImageToByte().OptimizetoPng();

                // Creates the descriptor directory when it is missing, so the first picture of a
                // new descriptor can be written; this does nothing if the directory already
                // exists.
                System.IO.Directory.CreateDirectory(Descriptor.Directory);
                System.IO.File.WriteAllBytes(GetTargetfile(), result);
            }
            // Runs after the source stream is disposed, so the next read of Picture picks up the
            // newly written file.
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // Both caches are cleared before the notifications are raised, so bound readers reload
            // from disk instead of getting the old bitmap or analysis.
            _ImageQualityResult = null;
            _cachedImage = null;
            RaisePropertyChanged(this, nameof(Picture));
            RaisePropertyChanged(this, nameof(ImageQualityResult));
        }

        /// <summary>
        /// A failed delete is only logged; UpdatePreview still runs, so the preview matches
        /// whatever is left on disk.
        /// </summary>
        internal void DeletePicture()
        {
            try
            {
                if (System.IO.File.Exists(GetTargetfile()))
                {
                    System.IO.File.Delete(GetTargetfile());
                }
            }
            catch(Exception e)
            {
                Logging.Current.Error(e.ToString());
            }
            UpdatePreview();
        }
    }
}
