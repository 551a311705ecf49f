/*
 * Draws an enabled hit box as a rectangular outline of four thin striped cylinders, redrawn in
 * full whenever the box raises PropertyChanged. The outline lies in the plane Z = -HeightMm and is
 * centered on X. It runs forward in Y from zero, or backward when ToRear is set. One striped
 * material is built once and shared by every view.
 */
using HelixToolkit.Wpf;

using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.HitBoxes
{
    public class HitBoxView
    {
        /// <summary>
        /// Lazily built and static, so every hit box view reuses the same material instance.
        /// </summary>
        private static Material _stripedMaterial;

        public Model3DGroup View { get; }
        public HitBox HitBox { get; }

        public HitBoxView(Model3DGroup view, HitBox hitBox)
        {
            View = view;
            HitBox = hitBox;
            Render();

            // A weak subscription keeps the hit box from holding this view alive. Any property
            // change triggers a full Render.
            WeakEventManager<HitBox, PropertyChangedEventArgs>.AddHandler(hitBox, nameof(HitBox.PropertyChanged), HitBoxChanged);
        }

        private void HitBoxChanged(object sender, PropertyChangedEventArgs e)
        {
            Render();
        }

        public void Render()
        {
            // Clearing first keeps redraws from piling up segments, and a disabled box leaves the
            // group empty.
            View.Children.Clear();
            if (!HitBox.IsEnabled)
                return;

            // Define 4 corners of the rectangle (foot area)
            double rearOffset = HitBox.ToRear ? -HitBox.LenghtMm : 0;
            // With LenghtMm = 300 and ToRear set, the rectangle spans Y from -300 to 0; without
            // ToRear it spans 0 to 300.
            Point3D p1 = new Point3D(-HitBox.WidthMm / 2d, rearOffset, -HitBox.HeightMm);
            Point3D p2 = new Point3D(HitBox.WidthMm / 2d, rearOffset, -HitBox.HeightMm);
            Point3D p3 = new Point3D(HitBox.WidthMm / 2d, rearOffset + HitBox.LenghtMm, -HitBox.HeightMm);
            Point3D p4 = new Point3D(-HitBox.WidthMm / 2d, rearOffset + HitBox.LenghtMm, -HitBox.HeightMm);

            var perimeter = new[]
            {
                (p1, p2),
                (p2, p3),
                (p3, p4),
                (p4, p1)
            };

            var striped = CreateStripedImageMaterial();
            foreach (var pair in perimeter)
            {
                var a = pair.Item1;
                var b = pair.Item2;
                var cylinder = RenderingHelpers.CreateCylinderModel(striped, a, b, 2.0, 32);
                View.Children.Add(cylinder);
            }
        }

        public static Material CreateStripedImageMaterial()
        {
            if (_stripedMaterial != null)
                return _stripedMaterial;
            System.Windows.Media.Color yellow = System.Windows.Media.Colors.Yellow;
            System.Windows.Media.Color black = System.Windows.Media.Colors.Black;

            // The 8×2 bitmap has a yellow top row and a black bottom row, which gives one stripe
            // pair per tile.
            var wb = new WriteableBitmap(8, 2, 96, 96, PixelFormats.Bgra32, null);
            int[] pixels = new int[8 * 2];

            for (int y = 0; y < 2; y++)
            {
                System.Windows.Media.Color color = (y % 2 == 0) ? yellow : black;
                // The value is packed as ARGB in an int, so on a little-endian machine the bytes
                // come out in Bgra32 order: blue, green, red, alpha.
                int packed = unchecked((int)(0xFF000000 | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B));
                for (int x = 0; x < 8; x++)
                    pixels[y * 8 + x] = packed;
            }

            // The stride is 32 bytes per row, which is 8 pixels × 4 bytes.
            wb.WritePixels(new Int32Rect(0, 0, 8, 2), pixels, 8 * 4, 0);

            var brush = new ImageBrush(wb)
            {
                TileMode = TileMode.Tile,
                Viewport = new System.Windows.Rect(0, 0, 1, 0.05),
                ViewportUnits = BrushMappingMode.RelativeToBoundingBox,
                Stretch = Stretch.Fill
            };
            _stripedMaterial = new DiffuseMaterial(brush);
            return _stripedMaterial;
        }
    }
}
