using HelixToolkit.Wpf;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    /// <summary>
    /// Cadre rectangulaire rigide fait de 4 profilés 40×80 en aluminium :
    ///  - 2 longs dans la longueur (X)
    ///  - 2 courts dans la largeur (Y)
    ///
    /// Profil logique du tube :
    ///    ProfileWidth  (40 mm) = section horizontale
    ///    ProfileHeight (80 mm) = section verticale
    ///
    /// Le cadre est centré en (0,0) dans son propre repère puis déplacé
    /// par le TranslateTransform.
    /// </summary>
    public class RectangularFrameVisual3D : ModelVisual3D
    {
        private readonly GeometryModel3D _geom;
        private readonly Material _mat;
        private readonly TranslateTransform3D _rootTranslate;
        /// <summary>
        /// Shared by all instances and read once, on first use. Callers only ever receive clones,
        /// so per-rail transforms and materials never touch it.
        /// </summary>
        private static Model3DGroup _cachedProfile;

        /// <summary>
        /// Brushes and group are frozen so one material instance can be shared by every rail
        /// without change tracking.
        /// </summary>
        private static Material CreateAluminiumMaterial()
        {
            // Diffus gris clair
            var diffuseBrush = new SolidColorBrush(Color.FromRgb(180, 180, 185));
            diffuseBrush.Freeze();
            var diffuse = new DiffuseMaterial(diffuseBrush);

            // Spéculaire blanc
            var specularBrush = new SolidColorBrush(Color.FromRgb(230, 230, 230));
            specularBrush.Freeze();
            var specular = new SpecularMaterial(specularBrush, 110);

            // Émission très légère pour éviter un aplat noir en l’absence de lumière
            var emissiveBrush = new SolidColorBrush(Color.FromRgb(12, 12, 12));
            emissiveBrush.Freeze();
            var emissive = new EmissiveMaterial(emissiveBrush);

            var group = new MaterialGroup
            {
                Children =
            {
                emissive,
                diffuse,
                specular
            }
            };
            group.Freeze();
            return group;
        }

        /// <summary>
        /// Builds one rail. It centres the source mesh on its bounds, scales it to targetLength ×
        /// ProfileWidth × ProfileHeight, turns it onto Y when alongX is false, then moves it to
        /// center.
        /// </summary>
        private ModelVisual3D CreateProfileInstance(double targetLength, bool alongX, Point3D center)
        {
            var profile = CreateModelGeometry(_mat);

            // Paramètres du modèle source (profil extrudé le long de X, section 40×80 en YZ)
            var baseBounds = profile.Bounds;
            var modelCenter = new Vector3D(
                baseBounds.X + baseBounds.SizeX * 0.5,
                baseBounds.Y + baseBounds.SizeY * 0.5,
                baseBounds.Z + baseBounds.SizeZ * 0.5);

            // The 1e-4 floor keeps a flat source bounding box from causing a division by zero.
            double baseLen = Math.Max(1e-4, baseBounds.SizeX);
            double baseWidth = Math.Max(1e-4, baseBounds.SizeY);
            double baseHeight = Math.Max(1e-4, baseBounds.SizeZ);

            // Scales en repère monde :
            // - X : longueur totale du profilé
            // - Y : profil 40 mm
            // - Z : profil 80 mm
            double scaleX = targetLength / baseLen;
            double scaleY = ProfileWidth / baseWidth;
            double scaleZ = ProfileHeight / baseHeight;

            // Order matters: scaling before the turn keeps targetLength on the source X axis, so a
            // Y rail ends up ProfileWidth thick along X.
            var transforms = new Transform3DGroup();
            transforms.Children.Add(new TranslateTransform3D(-modelCenter.X, -modelCenter.Y, -modelCenter.Z));
            transforms.Children.Add(new ScaleTransform3D(scaleX, scaleY, scaleZ));

            if (!alongX)
            {
                // 90° autour de Z : transforme l'axe longitudinal X en Y
                transforms.Children.Add(new RotateTransform3D(
                    new AxisAngleRotation3D(new Vector3D(0, 0, 1), 90)));
            }

            transforms.Children.Add(new TranslateTransform3D(center.X, center.Y, center.Z));
            profile.Transform = transforms;

            return new ModelVisual3D
            {
                Content = profile
            };
        }

        #region DependencyProperties

        public static readonly DependencyProperty FrameWidthProperty =
            DependencyProperty.Register(nameof(FrameWidth), typeof(double), typeof(RectangularFrameVisual3D),
                new PropertyMetadata(600.0, OnGeometryChanged));

        public static readonly DependencyProperty FrameLengthProperty =
            DependencyProperty.Register(nameof(FrameLength), typeof(double), typeof(RectangularFrameVisual3D),
                new PropertyMetadata(1000.0, OnGeometryChanged));

        public static readonly DependencyProperty ProfileWidthProperty =
            DependencyProperty.Register(nameof(ProfileWidth), typeof(double), typeof(RectangularFrameVisual3D),
                new PropertyMetadata(40.0, OnGeometryChanged));

        public static readonly DependencyProperty ProfileHeightProperty =
            DependencyProperty.Register(nameof(ProfileHeight), typeof(double), typeof(RectangularFrameVisual3D),
                new PropertyMetadata(80.0, OnGeometryChanged));

        public static readonly DependencyProperty TranslateXProperty =
            DependencyProperty.Register(nameof(TranslateX), typeof(double), typeof(RectangularFrameVisual3D),
                new PropertyMetadata(0.0, OnTransformChanged));

        public static readonly DependencyProperty TranslateYProperty =
            DependencyProperty.Register(nameof(TranslateY), typeof(double), typeof(RectangularFrameVisual3D),
                new PropertyMetadata(0.0, OnTransformChanged));

        public static readonly DependencyProperty TranslateZProperty =
            DependencyProperty.Register(nameof(TranslateZ), typeof(double), typeof(RectangularFrameVisual3D),
                new PropertyMetadata(0.0, OnTransformChanged));

        /// <summary>Largeur totale du cadre (axe Y).</summary>
        public double FrameWidth { get => (double)GetValue(FrameWidthProperty); set => SetValue(FrameWidthProperty, value); }

        /// <summary>Longueur totale du cadre (axe X).</summary>
        public double FrameLength { get => (double)GetValue(FrameLengthProperty); set => SetValue(FrameLengthProperty, value); }

        /// <summary>Profil horizontal du tube (mm) – ici 40.</summary>
        public double ProfileWidth { get => (double)GetValue(ProfileWidthProperty); set => SetValue(ProfileWidthProperty, value); }

        /// <summary>Profil vertical du tube (mm) – ici 80.</summary>
        public double ProfileHeight { get => (double)GetValue(ProfileHeightProperty); set => SetValue(ProfileHeightProperty, value); }

        /// <summary>Offset X du cadre dans le monde.</summary>
        public double TranslateX { get => (double)GetValue(TranslateXProperty); set => SetValue(TranslateXProperty, value); }

        /// <summary>Offset Y du cadre dans le monde.</summary>
        public double TranslateY { get => (double)GetValue(TranslateYProperty); set => SetValue(TranslateYProperty, value); }

        /// <summary>Offset Z du cadre dans le monde.</summary>
        public double TranslateZ { get => (double)GetValue(TranslateZProperty); set => SetValue(TranslateZProperty, value); }

        #endregion
        public RectangularFrameVisual3D()
        {
            // Un seul matériau aluminium
            _mat = CreateAluminiumMaterial();

            // Racine de la géométrie ; les profilés sont ajoutés comme enfants dans UpdateGeometry()
            _geom = new GeometryModel3D
            {
                Material = _mat,
                BackMaterial = _mat
            };

            // The rails are child ModelVisual3D objects added by UpdateGeometry, not geometry of
            // _geom.
            Content = _geom;

            // Transform racine persistant
            _rootTranslate = new TranslateTransform3D();
            Transform = _rootTranslate;

            // Callbacks do not fire for default values, so the first build and offsets run here.
            UpdateGeometry();
            UpdateTransform();
        }

        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((RectangularFrameVisual3D)d).UpdateGeometry();

        /// <summary>
        /// Each call returns a deep clone whose direct GeometryModel3D children carry the given
        /// material; the first call reads the embedded OBJ.
        /// </summary>
        public Model3DGroup CreateModelGeometry(Material material)
        {
            if (_cachedProfile == null)
            {
                var reader = new ObjReader();
                using (var ms = new MemoryStream(Ressources.Help.Profile40x80))
                {
                    _cachedProfile = reader.Read(ms);
                }
            }
            var clone = _cachedProfile.Clone();

            foreach (var geom in clone.Children.OfType<GeometryModel3D>())
            {
                geom.Material = material;
                geom.BackMaterial = material;
            }
            return clone;
        }

        private static void OnTransformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((RectangularFrameVisual3D)d).UpdateTransform();

        private void UpdateTransform()
        {
            _rootTranslate.OffsetX = TranslateX;
            _rootTranslate.OffsetY = TranslateY;
            _rootTranslate.OffsetZ = TranslateZ;
        }

        /// <summary>
        /// Rebuilds all four rails on any size change. With the defaults 600 × 1000 and profile 40
        /// × 80, the long rails sit at y = ±280, spanning 260..300 flush with the ±300 edge. The
        /// short rails are 520 long at x = ±480, between the long rails. Everything spans z 0..80.
        /// </summary>
        private void UpdateGeometry()
        {
            // Conserver le groupe navigable, reconstruire les enfants
            Children.Clear();

            // Sécurité sur les paramètres
            double w = Math.Max(1.0, FrameWidth);
            double l = Math.Max(1.0, FrameLength);
            // The clamped pw and ph only place the rails; CreateProfileInstance sizes the section
            // from ProfileWidth and ProfileHeight as stored.
            double pw = Math.Max(1.0, ProfileWidth);
            double ph = Math.Max(1.0, ProfileHeight);

            // Pose générale :
            // - 80 mm vertical (Z), posé au sol
            // - 40 mm horizontal, affleurant à l'extérieur du cadre
            double halfL = l * 0.5;
            double halfW = w * 0.5;
            double halfPw = pw * 0.5;
            double halfPh = ph * 0.5;

            // Deux grands profils le long de X, plaqués sur les bords ±halfW
            Children.Add(CreateProfileInstance(
                l,
                true,
                new Point3D(0, halfW - halfPw, halfPh)));

            Children.Add(CreateProfileInstance(
                l,
                true,
                new Point3D(0, -halfW + halfPw, halfPh)));

            // Deux petits profils le long de Y, entre les grands, aux extrémités ±halfL
            double shortLength = w - pw * 2.0;

            // shortLength is w − 2·pw. When FrameWidth is at or below twice the profile width it
            // is zero or negative, and the scale flattens or mirrors the short rails.
            Children.Add(CreateProfileInstance(
                shortLength,
                false,
                new Point3D(-halfL + halfPw, 0, halfPh)));

            Children.Add(CreateProfileInstance(
                shortLength,
                false,
                new Point3D(halfL - halfPw, 0, halfPh)));
        }
    }
}
