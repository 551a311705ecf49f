// Stand-in for HelixToolkit.Wpf's MaterialHelper: diffuse (and specular) materials from a colour or a brush.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class MaterialHelper
    {
        public static Material CreateMaterial(Color color) => CreateMaterial(new SolidColorBrush(color));

        public static Material CreateMaterial(Color color, double opacity) =>
            CreateMaterial(new SolidColorBrush(color) { Opacity = opacity });

        public static Material CreateMaterial(Brush brush) => new DiffuseMaterial(brush);

        /// <summary>A diffuse layer of the brush under a specular highlight of the given power and grey level.</summary>
        public static Material CreateMaterial(Brush brush, double specularPower, byte specularBrightness = 255, bool freeze = true)
        {
            var group = new MaterialGroup();
            group.Children.Add(new DiffuseMaterial(brush));
            var grey = Color.FromRgb(specularBrightness, specularBrightness, specularBrightness);
            group.Children.Add(new SpecularMaterial(new SolidColorBrush(grey), specularPower));
            if (freeze) group.Freeze();
            return group;
        }
    }
}
