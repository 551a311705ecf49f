/*
 * Supplies a lazily built, disk-cached thumbnail of a dashboard file to data binding. The first
 * read of ImageSource returns null and queues GetThumbnail on the application dispatcher. When
 * that finishes, the setter raises PropertyChanged so bound controls read the image again.
 * GetThumbnail reuses a PNG in the Thumbnails folder when one matches the file's path, write time
 * and width; otherwise it decodes the file and writes that PNG.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash;

public class GraphicalDashItemThumbnail : INotifyPropertyChanged
{
	public GraphicalDashItemThumbnail (string fileName, int decodeWidth)
	{
		FileName = new FileInfo(fileName).FullName;
		DecodeWidth = decodeWidth;
	}

	public event PropertyChangedEventHandler PropertyChanged;

	private System.Windows.Media.ImageSource _imageSource;

	public System.Windows.Media.ImageSource ImageSource
	{
		get
		{
			if (_imageSource == null)
			{
				// Several reads before the first load completes each queue a callback. The
				// repeated null check inside makes the later callbacks do nothing.
				Application.Current.Dispatcher.InvokeAsync(() =>
				{
					lock (this)
					{
						if (_imageSource == null)
						{
							ImageSource = GetThumbnail(FileName, DecodeWidth);
						}
					}
				});

			}
			return _imageSource;
		}

		set
		{
			if (Equals(_imageSource, value))
			{
				return;
			}

			_imageSource = value;

			OnPropertyChanged();
		}
	}

	public string FileName { get; }

	public int DecodeWidth { get; }

	protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	private System.Windows.Media.ImageSource GetThumbnail(string file, int decodeWidth)
	{
		string thumbnailFile = null;

		if (decodeWidth > 0)
		{
			FileInfo fileInfo = new FileInfo(file);
			// The name hashes the full path, last write time and width, so editing the file or
			// asking for another width yields a new cache file. The Thumbnails folder is relative
			// to the current directory.
			thumbnailFile = "Thumbnails\\" + (fileInfo.FullName + fileInfo.LastWriteTime.ToString() + decodeWidth.ToString()).GetMd5Hash() + ".png";
			Directory.CreateDirectory("Thumbnails");

			if (File.Exists(thumbnailFile))
			{
				file = thumbnailFile;
				using FileStream pngStream = File.OpenRead(file);
				BitmapImage pngImage = new BitmapImage();
				pngImage.BeginInit();
				pngImage.CacheOption = BitmapCacheOption.OnLoad;
				pngImage.StreamSource = pngStream;
				pngImage.EndInit();
				pngImage.Freeze();
				return pngImage;
			}
		}

		using FileStream stream = File.OpenRead(file);

		BitmapImage img = new BitmapImage();
		img.BeginInit();
		img.CacheOption = BitmapCacheOption.OnLoad;
		img.StreamSource = stream;
		// With a width of 0 the image decodes at full size, and no PNG is written because
		// thumbnailFile stays null.
		img.DecodePixelWidth = decodeWidth;
		img.EndInit();
		img.Freeze();

		BitmapEncoder encoder = new PngBitmapEncoder();
		encoder.Frames.Add(BitmapFrame.Create(img));

		if (thumbnailFile != null)
		{
			using FileStream thumbnailFileStream = new FileStream(thumbnailFile, FileMode.Create);
			encoder.Save(thumbnailFileStream);
		}

		return img;
	}
}
