/*
 * Draws a rectangular frame of four aluminium-coloured profiles in WPF 3D. The profile mesh is
 * parsed once from an embedded OBJ resource into a static cache. Each child gets its own clone,
 * which is centered, scaled to the requested length and section, optionally turned 90° and moved
 * into place. Changing any of the four size properties rebuilds all children, while the three
 * translation properties only move a single root TranslateTransform3D. All children share one
 * frozen material.
 */
namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Media.Media3D;
  using System.Windows.Threading;
  using HelixToolkit.Wpf;

  public class RectangularFrameVisual3D : ModelVisual3D
  {
    /// <summary>
    /// Holds the material but receives no mesh here; the visible frame is made of the children
    /// added by UpdateGeometry.
    /// </summary>
    private readonly GeometryModel3D _geom;
    private readonly Material _mat;
    /// <summary>
    /// Root offset for the whole frame, so moving the frame needs no rebuild.
    /// </summary>
    private readonly TranslateTransform3D _rootTranslate;

    // -------------------------
    // Dependency properties
    // -------------------------
    public static readonly DependencyProperty FrameWidthProperty =
        DependencyProperty.Register(nameof(FrameWidth), typeof(double), typeof(RectangularFrameVisual3D),
            new PropertyMetadata(600.0, OnGeometryChanged));

    /// <summary>
    /// Sets the length of the two long profiles along X and the X position of the short ones; the
    /// default is 1000 mm.
    /// </summary>
    public static readonly DependencyProperty FrameLengthProperty =
        DependencyProperty.Register(nameof(FrameLength), typeof(double), typeof(RectangularFrameVisual3D),
            new PropertyMetadata(1000.0, OnGeometryChanged));

    public static readonly DependencyProperty ProfileWidthProperty =
        DependencyProperty.Register(nameof(ProfileWidth), typeof(double), typeof(RectangularFrameVisual3D),
            new PropertyMetadata(40.0, OnGeometryChanged));

    public static readonly DependencyProperty ProfileHeightProperty =
        DependencyProperty.Register(nameof(ProfileHeight), typeof(double), typeof(RectangularFrameVisual3D),
            new PropertyMetadata(80.0, OnGeometryChanged));

    // Translation properties (mm)
    public static readonly DependencyProperty TranslateXProperty =
        DependencyProperty.Register(nameof(TranslateX), typeof(double), typeof(RectangularFrameVisual3D),
            new PropertyMetadata(0.0, OnTransformChanged));
    public static readonly DependencyProperty TranslateYProperty =
        DependencyProperty.Register(nameof(TranslateY), typeof(double), typeof(RectangularFrameVisual3D),
            new PropertyMetadata(0.0, OnTransformChanged));
    public static readonly DependencyProperty TranslateZProperty =
        DependencyProperty.Register(nameof(TranslateZ), typeof(double), typeof(RectangularFrameVisual3D),
            new PropertyMetadata(0.0, OnTransformChanged));

    /// <summary>
    /// Static, so the OBJ is read once per process and shared by every instance; each use works on
    /// a clone.
    /// </summary>
    static Model3DGroup _cachedProfile;

    /// <summary>
    /// Combines a faint emissive term, a grey diffuse layer and a specular layer with power 110.
    /// Every part is frozen so that one instance can be shared by all profiles.
    /// </summary>
    private static Material CreateAluminiumMaterial()
    {
      // Base: cool grey
      var diffuseBrush = new SolidColorBrush(Color.FromRgb(180, 180, 185));
      diffuseBrush.Freeze();
      var diffuse = new DiffuseMaterial(diffuseBrush);

      // Specular: near-white
      var specularBrush = new SolidColorBrush(Color.FromRgb(230, 230, 230));
      specularBrush.Freeze();
      var specular = new SpecularMaterial(specularBrush, 110);

      // VERY slight emissive so shadowed faces aren’t black
      var emissiveBrush = new SolidColorBrush(Color.FromRgb(12, 12, 12));
      emissiveBrush.Freeze();
      var emissive = new EmissiveMaterial(emissiveBrush);

      var group = new MaterialGroup
      {
        Children = { emissive, diffuse, specular }
      };
      group.Freeze();
      return group;
    }

    private ModelVisual3D CreateProfileInstance(double targetLength, bool alongX, Point3D center)
    {
      // Each call gets a new clone of the cached profile, so the transform set below stays private
      // to this instance.
      var original = CreateModelGeometry(_mat);

      // Compute bounds ONCE on original geometry
      Rect3D bounds = original.Bounds;

      // Bounds center of the untransformed mesh, used to move the mesh onto the origin before
      // scaling.
      Vector3D boundsCenter = new Vector3D(
          bounds.X + bounds.SizeX * 0.5,
          bounds.Y + bounds.SizeY * 0.5,
          bounds.Z + bounds.SizeZ * 0.5);

      // Avoid division by zero in weird models
      double baseLength = Math.Max(1e-4, bounds.SizeX);
      double baseWidth = Math.Max(1e-4, bounds.SizeY);
      double baseHeight = Math.Max(1e-4, bounds.SizeZ);

      // Scales
      double scaleX = targetLength / baseLength; // always scale along length
      // The mesh's X extent becomes targetLength and its Y and Z extents become the profile
      // section; for example, a 40 mm wide mesh with ProfileWidth 40 keeps a Y scale of 1.
      double scaleY = this.ProfileWidth / baseWidth;
      double scaleZ = this.ProfileHeight / baseHeight;

      // Transform3DGroup applies its children in order. Centering first makes the scale act about
      // the mesh center, and scaling before the rotation keeps X as the length axis.
      var transform = new Transform3DGroup();

      // 1) Center geometry around origin
      transform.Children.Add(new TranslateTransform3D(
          -boundsCenter.X,
          -boundsCenter.Y,
          -boundsCenter.Z));

      // 2) Scale to required length along X and to the profile section along Y/Z
      transform.Children.Add(new ScaleTransform3D(scaleX, scaleY, scaleZ));

      // 3) Rotate so that its long axis becomes Y (unless it should stay along X)
      if (!alongX)
      {
        // Rotate 90° around Z: X → Y, so the part will run along Y
        transform.Children.Add(new RotateTransform3D(
            new AxisAngleRotation3D(new Vector3D(0, 0, 1), 90)));
      }

      // 4) Translate to final position
      transform.Children.Add(new TranslateTransform3D(
          center.X,
          center.Y,
          center.Z));

      var instanceGeom = original;
      instanceGeom.Transform = transform;

      return new ModelVisual3D { Content = instanceGeom };
    }

    public double FrameWidth
    {
      get { return (double)GetValue(FrameWidthProperty); }
      set { SetValue(FrameWidthProperty, value); }
    }

    public double FrameLength
    {
      get { return (double)GetValue(FrameLengthProperty); }
      set { SetValue(FrameLengthProperty, value); }
    }

    public double ProfileWidth
    {
      get { return (double)GetValue(ProfileWidthProperty); }
      set { SetValue(ProfileWidthProperty, value); }
    }

    public double ProfileHeight
    {
      get { return (double)GetValue(ProfileHeightProperty); }
      set { SetValue(ProfileHeightProperty, value); }
    }

    public double TranslateX
    {
      get => (double)GetValue(TranslateXProperty);
      set => SetValue(TranslateXProperty, value);
    }
    public double TranslateY
    {
      get => (double)GetValue(TranslateYProperty);
      set => SetValue(TranslateYProperty, value);
    }
    public double TranslateZ
    {
      get => (double)GetValue(TranslateZProperty);
      set => SetValue(TranslateZProperty, value);
    }

    public RectangularFrameVisual3D()
    {
      _mat = CreateAluminiumMaterial();

      _geom = new GeometryModel3D
      {
        Material = _mat,
        BackMaterial = _mat
      };
      this.Content = _geom;

      // SINGLE root transform, cheap to update
      _rootTranslate = new TranslateTransform3D();
      this.Transform = _rootTranslate;

      // Dependency property callbacks only fire on changes, so the default sizes and offsets are
      // applied explicitly here.
      UpdateGeometry();
      UpdateTransform();
    }

    /// <summary>
    /// Any of the four size properties triggers a full rebuild of the children.
    /// </summary>
    private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((RectangularFrameVisual3D)d).UpdateGeometry();
    }

    public Model3DGroup CreateModelGeometry(Material material)
    {
      // The ObjReader parses the embedded Profile40x80 bytes on first use only.
      if (_cachedProfile == null)
      {
        ObjReader objReader = new ObjReader(null);
        using (MemoryStream memoryStream = new MemoryStream(SimHub.Plugins.Motion.Ressources.Help.Profile40x80))
        {
          _cachedProfile = objReader.Read(memoryStream);
        }
      }
      
      // Cloning keeps per-instance materials and transforms off the shared cache.
      Model3DGroup group = _cachedProfile.Clone();

      foreach (var geomModel in group.Children.OfType<GeometryModel3D>())
      {
        geomModel.Material = material;
        geomModel.BackMaterial = material;
      }

      return group;
    }

    private static void OnTransformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((RectangularFrameVisual3D)d).UpdateTransform();
    }

    /// <summary>
    /// Only the offsets change; the children are untouched.
    /// </summary>
    private void UpdateTransform()
    {
      _rootTranslate.OffsetX = TranslateX;
      _rootTranslate.OffsetY = TranslateY;
      _rootTranslate.OffsetZ = TranslateZ;
    }

    private void UpdateGeometry()
    {
      // Old children are dropped first, so each call leaves exactly four profiles.
      this.Children.Clear();

      // FrameWidth spaces the long profiles in Y and FrameLength sets their length along X; each
      // size is floored at 1.
      double W = Math.Max(1, this.FrameWidth);   // X (width of frame)
      double L = Math.Max(1, this.FrameLength);  // Y (length of frame)
      double Wp = Math.Max(1, this.ProfileWidth);
      double Hp = Math.Max(1, this.ProfileHeight);

      // With the defaults W 600, L 1000, Wp 40 and Hp 80, the long profiles are 1000 long at Y
      // ±280 and the short ones are 520 long at X ±480. All are centered at Z 40, so they rest on
      // Z 0.
      double halfL = L / 2.0;
      double halfW = W / 2.0;
      double halfWp = Wp / 2.0;
      double halfHp = Hp / 2.0;

      // ---- Long profiles along X, at Y = ±(frame half width)
      Children.Add(CreateProfileInstance(
          L,
          alongX: true,
          center: new Point3D(
              0,                    // centered horizontally
              +halfW - halfWp,      // front
              +halfHp)));            // half height upward

      Children.Add(CreateProfileInstance(
          L,
          alongX: true,
          center: new Point3D(
              0,
              -halfW + halfWp,      // back
              +halfHp)));

      // ---- Short profiles along Y, at X = ±(frame half length)
      double interiorLength = W - Wp * 2;  // inner span between the two long profiles

      // The short profiles fill the gap between the long ones. If FrameWidth is at most twice
      // ProfileWidth, this length is zero or negative.
      Children.Add(CreateProfileInstance(
          interiorLength,
          alongX: false,
          center: new Point3D(
              -halfL + halfWp,      // left
              0,                    // centered vertically
              +halfHp)));            // half height upward

      Children.Add(CreateProfileInstance(
          interiorLength,
          alongX: false,
          center: new Point3D(
              +halfL - halfWp,      // right
              0,
              +halfHp)));            // half height upward
    }
  }
}
