// Stand-in for MahApps.Metro.IconPacks (outside library, not served): the Material icon control and the
// Material and FontAwesome icon kinds, holding only the kinds that the parts name. The icon draws a
// plain placeholder (a frame in its Foreground) unless its Kind is None; the library's glyph shapes are
// not part of the stand-in.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/iconpacks", "iconPacks")]

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        None,
        Image,
    }

    public enum PackIconFontAwesomeKind
    {
        None,
    }

    public class PackIconMaterial : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial),
            new FrameworkPropertyMetadata(PackIconMaterialKind.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public PackIconMaterialKind Kind
        {
            get => (PackIconMaterialKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Kind != PackIconMaterialKind.None && ActualWidth > 2 && ActualHeight > 2)
            {
                drawingContext.DrawRectangle(null, new Pen(Foreground, 1), new Rect(0.5, 0.5, ActualWidth - 1, ActualHeight - 1));
            }
        }
    }
}
