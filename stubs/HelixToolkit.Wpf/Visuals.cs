// Stand-in for HelixToolkit.Wpf's visuals: DefaultLights, SunLight, LinesVisual3D, BillboardTextVisual3D, SphereVisual3D
// and BoxVisual3D, each a ModelVisual3D that rebuilds its model when a property changes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            var lights = new Model3DGroup();
            lights.Children.Add(new AmbientLight(Color.FromRgb(64, 64, 64)));
            lights.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -1)));
            lights.Children.Add(new DirectionalLight(Color.FromRgb(128, 128, 128), new Vector3D(1, 1, -0.5)));
            Content = lights;
        }
    }

    public class SunLight : ModelVisual3D
    {
        public SunLight()
        {
            Content = new DirectionalLight(Colors.White, new Vector3D(-0.3, -0.5, -1));
        }
    }

    /// <summary>Base of the stand-in visuals: Content is rebuilt by Build() whenever a property changes.</summary>
    public abstract class BuiltVisual3D : ModelVisual3D
    {
        protected static void Rebuild(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((BuiltVisual3D)d).Content = ((BuiltVisual3D)d).Build();

        protected abstract Model3D Build();
    }

    /// <summary>Each pair of Points is one segment, drawn as a tube Thickness units across.</summary>
    public class LinesVisual3D : BuiltVisual3D
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(nameof(Points), typeof(Point3DCollection), typeof(LinesVisual3D), new PropertyMetadata(null, Rebuild));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Color), typeof(LinesVisual3D), new PropertyMetadata(Colors.Black, Rebuild));
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(nameof(Thickness), typeof(double), typeof(LinesVisual3D), new PropertyMetadata(1.0, Rebuild));

        public LinesVisual3D()
        {
            Points = new Point3DCollection();
        }

        public Point3DCollection Points { get => (Point3DCollection)GetValue(PointsProperty); set => SetValue(PointsProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public double Thickness { get => (double)GetValue(ThicknessProperty); set => SetValue(ThicknessProperty, value); }

        protected override Model3D Build()
        {
            var mb = new MeshBuilder();
            var points = Points;
            for (int i = 0; points != null && i + 1 < points.Count; i += 2)
            {
                // Each segment is a tube Thickness world units across here, while HelixToolkit's
                // LinesVisual3D draws lines Thickness pixels wide on screen.
                if (points[i] != points[i + 1]) mb.AddCylinder(points[i], points[i + 1], Thickness, 6);
            }
            return new GeometryModel3D(mb.ToMesh(), MaterialHelper.CreateMaterial(Color));
        }
    }

    /// <summary>A text label on a square at Position, painted from a TextBlock.</summary>
    public class BillboardTextVisual3D : BuiltVisual3D
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(BillboardTextVisual3D), new PropertyMetadata(null, Rebuild));
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(nameof(Position), typeof(Point3D), typeof(BillboardTextVisual3D), new PropertyMetadata(new Point3D(), Rebuild));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(BillboardTextVisual3D), new PropertyMetadata(Brushes.Black, Rebuild));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(BillboardTextVisual3D), new PropertyMetadata(null, Rebuild));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(nameof(FontSize), typeof(double), typeof(BillboardTextVisual3D), new PropertyMetadata(12.0, Rebuild));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register(nameof(Padding), typeof(Thickness), typeof(BillboardTextVisual3D), new PropertyMetadata(new Thickness(0), Rebuild));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Point3D Position { get => (Point3D)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        protected override Model3D Build()
        {
            var label = new TextBlock { Text = Text, Foreground = Foreground, Background = Background, FontSize = FontSize, Padding = Padding };
            double w = FontSize * (Text?.Length ?? 0) * 0.6 + Padding.Left + Padding.Right, h = FontSize + Padding.Top + Padding.Bottom;
            var p = Position;
            var mb = new MeshBuilder();
            // The label lies flat in the XZ plane and never turns, while HelixToolkit's
            // BillboardTextVisual3D always faces the camera at a fixed screen size.
            mb.AddQuad(new Point3D(p.X - w / 2, p.Y, p.Z - h / 2), new Point3D(p.X + w / 2, p.Y, p.Z - h / 2),
                new Point3D(p.X + w / 2, p.Y, p.Z + h / 2), new Point3D(p.X - w / 2, p.Y, p.Z + h / 2));
            var mesh = mb.ToMesh();
            mesh.TextureCoordinates = new PointCollection { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(1, 0), new Point(0, 0), new Point(0, 1) };
            return new GeometryModel3D(mesh, new DiffuseMaterial(new VisualBrush(label)));
        }
    }

    /// <summary>Base of the solid shapes: Fill paints them unless Material is set.</summary>
    public abstract class MeshElement3D : BuiltVisual3D
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(MeshElement3D), new PropertyMetadata(Brushes.Blue, Rebuild));
        public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(nameof(Material), typeof(Material), typeof(MeshElement3D), new PropertyMetadata(null, Rebuild));

        public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public Material Material { get => (Material)GetValue(MaterialProperty); set => SetValue(MaterialProperty, value); }

        protected override Model3D Build() => new GeometryModel3D(Tessellate(), Material ?? MaterialHelper.CreateMaterial(Fill));

        protected abstract MeshGeometry3D Tessellate();
    }

    public class SphereVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(nameof(Center), typeof(Point3D), typeof(SphereVisual3D), new PropertyMetadata(new Point3D(), Rebuild));
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(nameof(Radius), typeof(double), typeof(SphereVisual3D), new PropertyMetadata(1.0, Rebuild));
        public static readonly DependencyProperty ThetaDivProperty = DependencyProperty.Register(nameof(ThetaDiv), typeof(int), typeof(SphereVisual3D), new PropertyMetadata(30, Rebuild));
        public static readonly DependencyProperty PhiDivProperty = DependencyProperty.Register(nameof(PhiDiv), typeof(int), typeof(SphereVisual3D), new PropertyMetadata(15, Rebuild));

        public Point3D Center { get => (Point3D)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }
        public double Radius { get => (double)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }
        public int ThetaDiv { get => (int)GetValue(ThetaDivProperty); set => SetValue(ThetaDivProperty, value); }
        public int PhiDiv { get => (int)GetValue(PhiDivProperty); set => SetValue(PhiDivProperty, value); }

        protected override MeshGeometry3D Tessellate()
        {
            var mb = new MeshBuilder();
            mb.AddSphere(Center, Radius, ThetaDiv, PhiDiv);
            return mb.ToMesh();
        }
    }

    /// <summary>A box around Center: Length along X, Width along Y, Height along Z.</summary>
    public class BoxVisual3D : MeshElement3D
    {
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(nameof(Center), typeof(Point3D), typeof(BoxVisual3D), new PropertyMetadata(new Point3D(), Rebuild));
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register(nameof(Length), typeof(double), typeof(BoxVisual3D), new PropertyMetadata(1.0, Rebuild));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(nameof(Width), typeof(double), typeof(BoxVisual3D), new PropertyMetadata(1.0, Rebuild));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(nameof(Height), typeof(double), typeof(BoxVisual3D), new PropertyMetadata(1.0, Rebuild));

        public Point3D Center { get => (Point3D)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }
        public double Length { get => (double)GetValue(LengthProperty); set => SetValue(LengthProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }

        protected override MeshGeometry3D Tessellate()
        {
            var c = Center;
            double x = Length / 2, y = Width / 2, z = Height / 2;
            Point3D P(int i, int j, int k) => new Point3D(c.X + i * x, c.Y + j * y, c.Z + k * z);
            var mb = new MeshBuilder();
            mb.AddQuad(P(-1, -1, -1), P(-1, 1, -1), P(1, 1, -1), P(1, -1, -1));
            mb.AddQuad(P(-1, -1, 1), P(1, -1, 1), P(1, 1, 1), P(-1, 1, 1));
            mb.AddQuad(P(-1, -1, -1), P(1, -1, -1), P(1, -1, 1), P(-1, -1, 1));
            mb.AddQuad(P(-1, 1, -1), P(-1, 1, 1), P(1, 1, 1), P(1, 1, -1));
            mb.AddQuad(P(-1, -1, -1), P(-1, -1, 1), P(-1, 1, 1), P(-1, 1, -1));
            mb.AddQuad(P(1, -1, -1), P(1, 1, -1), P(1, 1, 1), P(1, -1, 1));
            return mb.ToMesh();
        }
    }
}
