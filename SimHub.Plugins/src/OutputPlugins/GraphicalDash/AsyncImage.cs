/*
 * Shows a picture from a file path without blocking the UI thread. Each ImagePath change reads and
 * decodes the file inside Task.Run, then assigns the bitmap to Source after the await. A path to
 * no existing file clears Source.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash;

public class AsyncImage : Image
{
	public static readonly DependencyProperty ImagePathProperty = DependencyProperty.Register(name: nameof(ImagePath),
		propertyType: typeof(string),
		ownerType: typeof(AsyncImage),
		typeMetadata: new PropertyMetadata(async (o, e) =>
		{
			await ((AsyncImage) o).LoadImageAsync((string) e.NewValue);
		}));

	public string ImagePath
	{
		get => (string) GetValue(ImagePathProperty);
		set => SetValue(ImagePathProperty, value);
	}

	private async Task LoadImageAsync(string imagePath)
	{
		if (!File.Exists(imagePath))
		{
			Source = null;
			return;
		}

		BitmapImage imageSource = await Task.Run(() =>
		{
			using FileStream stream = File.OpenRead(imagePath);
			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			// OnLoad reads the whole stream during EndInit, so the bitmap stays usable after the
			// using block closes the file. Freeze lets it be handed from the pool thread to the
			// UI.
			bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
			bitmapImage.StreamSource = stream;
			bitmapImage.EndInit();
			bitmapImage.Freeze();
			return bitmapImage;
		});

		Source = imageSource;
	}
}
