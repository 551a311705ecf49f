using HelixToolkit.Wpf;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    /// <summary>
    /// Représentation 3D simplifiée d'un vérin :
    /// corps fixe + tige + extrémité sphérique.
    /// La longueur totale est calculée à partir de la course et de l'extension demandée.
    /// </summary>
    public class LinearActuatorVisual3D : ModelVisual3D
    {
        private readonly TranslateTransform3D _rootTranslate;

        // Corps fixe (boîtier rouge)
        private readonly BoxVisual3D _body;

        // Tige mobile (cylindre argenté)
        private readonly ModelVisual3D _rodVisual;
        private readonly ScaleTransform3D _rodScale;
        private readonly TranslateTransform3D _rodTranslate;

        // Extrémité sphérique de la tige (pour matérialiser la liaison côté nacelle)
        private readonly SphereVisual3D _rodEndBall;

        #region Dependency properties

        /// <summary>
        /// Geometry properties rebuild every part on each change; stored values are never coerced,
        /// and clamping happens only inside UpdateGeometry.
        /// </summary>
        public static readonly DependencyProperty StrokeMmProperty =
            DependencyProperty.Register(
                nameof(StrokeMm),
                typeof(double),
                typeof(LinearActuatorVisual3D),
                new PropertyMetadata(100.0, OnGeometryChanged));

        /// <summary>
        /// NaN by default, which UpdateGeometry reads as half the stroke; values outside 0..stroke
        /// are clamped there, not when stored.
        /// </summary>
        public static readonly DependencyProperty ExtensionMmProperty =
            DependencyProperty.Register(
                nameof(ExtensionMm),
                typeof(double),
                typeof(LinearActuatorVisual3D),
                new PropertyMetadata(double.NaN, OnGeometryChanged));

        public static readonly DependencyProperty BodyWidthMmProperty =
            DependencyProperty.Register(
                nameof(BodyWidthMm),
                typeof(double),
                typeof(LinearActuatorVisual3D),
                new PropertyMetadata(40.0, OnGeometryChanged));

        public static readonly DependencyProperty BodyDepthMmProperty =
            DependencyProperty.Register(
                nameof(BodyDepthMm),
                typeof(double),
                typeof(LinearActuatorVisual3D),
                new PropertyMetadata(40.0, OnGeometryChanged));

        public static readonly DependencyProperty RodDiameterMmProperty =
            DependencyProperty.Register(
                nameof(RodDiameterMm),
                typeof(double),
                typeof(LinearActuatorVisual3D),
                new PropertyMetadata(18.0, OnGeometryChanged));

        /// <summary>
        /// Translate properties only change the root offsets and never rebuild the parts.
        /// </summary>
        public static readonly DependencyProperty TranslateXProperty =
            DependencyProperty.Register(
                nameof(TranslateX),
                typeof(double),
                typeof(LinearActuatorVisual3D),
                new PropertyMetadata(0.0, OnTransformChanged));

        public static readonly DependencyProperty TranslateYProperty =
            DependencyProperty.Register(
                nameof(TranslateY),
                typeof(double),
                typeof(LinearActuatorVisual3D),
                new PropertyMetadata(0.0, OnTransformChanged));

        public static readonly DependencyProperty TranslateZProperty =
            DependencyProperty.Register(
                nameof(TranslateZ),
                typeof(double),
                typeof(LinearActuatorVisual3D),
                new PropertyMetadata(0.0, OnTransformChanged));

        /// <summary>
        /// Longueur nécessaire pour atteindre cette course avec une certaine amplitude.
        /// </summary>
        public static readonly DependencyProperty MinTotalHeightMmProperty =
            DependencyProperty.Register(
                nameof(MinTotalHeightMm),
                typeof(double),
                typeof(LinearActuatorVisual3D),
                new PropertyMetadata(double.NaN, OnGeometryChanged));

        /// <summary>
        /// Course totale du vérin.
        /// </summary>
        public double StrokeMm
        {
            get => (double)GetValue(StrokeMmProperty);
            set => SetValue(StrokeMmProperty, value);
        }

        /// <summary>
        /// Allongement instantané du vérin.
        /// Bornée entre 0 et StrokeMm.
        /// </summary>
        public double ExtensionMm
        {
            get => (double)GetValue(ExtensionMmProperty);
            set => SetValue(ExtensionMmProperty, value);
        }

        /// <summary>
        /// Largeur (X) du corps fixe.
        /// </summary>
        public double BodyWidthMm
        {
            get => (double)GetValue(BodyWidthMmProperty);
            set => SetValue(BodyWidthMmProperty, value);
        }

        /// <summary>
        /// Profondeur (Y) du corps fixe.
        /// </summary>
        public double BodyDepthMm
        {
            get => (double)GetValue(BodyDepthMmProperty);
            set => SetValue(BodyDepthMmProperty, value);
        }

        /// <summary>
        /// Diamètre de la tige.
        /// </summary>
        public double RodDiameterMm
        {
            get => (double)GetValue(RodDiameterMmProperty);
            set => SetValue(RodDiameterMmProperty, value);
        }

        /// <summary>
        /// Position X du vérin dans le monde.
        /// </summary>
        public double TranslateX
        {
            get => (double)GetValue(TranslateXProperty);
            set => SetValue(TranslateXProperty, value);
        }

        /// <summary>
        /// Position Y du vérin dans le monde.
        /// </summary>
        public double TranslateY
        {
            get => (double)GetValue(TranslateYProperty);
            set => SetValue(TranslateYProperty, value);
        }

        /// <summary>
        /// Position Z du vérin dans le monde.
        /// </summary>
        public double TranslateZ
        {
            get => (double)GetValue(TranslateZProperty);
            set => SetValue(TranslateZProperty, value);
        }

        /// <summary>
        /// Longueur utile retractée du vérin (Hmin).
        /// Permet d'ajuster la longueur totale quand il y a corrélation
        /// entre Amplitude et Longueur utile.
        /// </summary>
        public double MinTotalHeightMm
        {
            get => (double)GetValue(MinTotalHeightMmProperty);
            set => SetValue(MinTotalHeightMmProperty, value);
        }
        #endregion

        public LinearActuatorVisual3D()
        {
            // Transform global
            _rootTranslate = new TranslateTransform3D();
            // The same TranslateTransform3D stays on Transform for the object's life;
            // UpdateRootTransform only changes its offsets.
            this.Transform = _rootTranslate;

            // Corps fixe
            _body = new BoxVisual3D
            {
                Fill = new SolidColorBrush(Colors.IndianRed)
            };

            // Tige mobile : cylindre propre (cap au sol, cap en bout, diamètre réel)
            var rodMaterialBrush = new SolidColorBrush(Colors.DarkGray);
            var rodMaterial = new DiffuseMaterial(rodMaterialBrush);

            var rodBuilder = new MeshBuilder(false, false, false);
            // Unit-length cylinder from z=0 to z=1 with both ends capped; length and section come
            // only from _rodScale, so the mesh is built once.
            rodBuilder.AddCylinder(
                new Point3D(0, 0, 0.0),
                new Point3D(0, 0, 1.0),
                0.5,
                32,
                true,
                true);

            var rodGeometry = rodBuilder.ToMesh(true);
            var rodModel = new GeometryModel3D
            {
                Geometry = rodGeometry,
                Material = rodMaterial,
                BackMaterial = rodMaterial
            };

            _rodScale = new ScaleTransform3D();
            _rodTranslate = new TranslateTransform3D();

            // Order matters: scaling first keeps the cylinder base at z=0 while it stretches, then
            // the translate moves it; reversed, the offset would be multiplied by ScaleZ.
            var rodTransformGroup = new Transform3DGroup();
            rodTransformGroup.Children.Add(_rodScale);
            rodTransformGroup.Children.Add(_rodTranslate);

            _rodVisual = new ModelVisual3D
            {
                Content = rodModel,
                Transform = rodTransformGroup
            };

            _rodEndBall = new SphereVisual3D
            {
                Radius = 1,
                PhiDiv = 24,
                ThetaDiv = 24,
                Fill = new SolidColorBrush(Colors.DarkGray)
            };

            Children.Add(_body);
            Children.Add(_rodVisual);
            Children.Add(_rodEndBall);

            // Property callbacks do not fire for default values, so both updates run once here.
            UpdateGeometry();
            UpdateRootTransform();
        }

        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((LinearActuatorVisual3D)d).UpdateGeometry();

        private static void OnTransformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((LinearActuatorVisual3D)d).UpdateRootTransform();

        /// <summary>
        /// In its local frame the actuator hangs rod-down, with the body above and the ball at the
        /// lower rod end. Worked case with stroke 100, rod 18, extension unset and Hmin 100:
        /// extension 50, driftOrigin 40, body 171 high over z 49..220, rod over z −41..49, ball
        /// centred at −41.
        /// </summary>
        private void UpdateGeometry()
        {
            // Sécurité sur les données d'entrée
            double stroke = Math.Max(1.0, StrokeMm);

            // ExtensionMm si non fourni => demi-course
            double extension = double.IsNaN(ExtensionMm)
                ? stroke * 0.5
                : Math.Max(0.0, Math.Min(ExtensionMm, stroke));

            double rodDiam = Math.Max(1.0, RodDiameterMm);

            // --- CORPS ---
            // Hauteur fixe du corps : course + 80 mm, moins le rayon de la tige
            double bodyHeight = stroke + 80.0 - RodDiameterMm / 2.0;

            // bodyHeight uses the raw RodDiameterMm, and the body offset adds RodDiameterMm/2
            // back, so the body top always lands at driftOrigin + stroke + 80.
            double ballRad = rodDiam * 0.5;
            double bodyHalf = ballRad; // hauteur de la tige dans le corps 

            // On ne peut pas passer sous la butée mécanique
            double relext = Math.Max(extension, 0.0);

            double driftOrigin = 0.0;
            // Ajustement pour que Hmin soit respectée
            if (!double.IsNaN(MinTotalHeightMm) && MinTotalHeightMm > 0.0)
            {
                // Longueur actuelle avant correction
                var H = bodyHeight + bodyHalf;

                // H equals stroke + 80 whenever RodDiameterMm is at least 1, so the shift lifts
                // the body top to Hmin + 120 only when stroke + 80 falls short. With Hmin NaN or ≤
                // 0 there is no shift.
                if (H < (MinTotalHeightMm + 120))
                {
                    driftOrigin = MinTotalHeightMm + 120 - H;
                }
            }


            // The drift goes into the rod length, so the ball's lowest point stays at z =
            // −extension whatever Hmin is; only the body moves up.
            double rodLength = relext + driftOrigin;

            // ---- Application ----
            _body.Width = Math.Max(1.0, BodyWidthMm);
            _body.Length = Math.Max(1.0, BodyDepthMm);
            _body.Height = bodyHeight;
            _body.Transform = new TranslateTransform3D(
                0.0,
                 0.0,
                 driftOrigin + bodyHeight * 0.5 + RodDiameterMm / 2);

            // Tige : cylindre construit avec caps aux deux bouts
            double adjustedLength = rodLength - rodDiam / 2;

            // Removing the radius in adjustedLength and adding it back in ScaleZ makes the rod
            // exactly rodLength long. With zero extension and no drift, ScaleZ is 0 and the rod
            // collapses.
            _rodScale.ScaleX = rodDiam;
            _rodScale.ScaleY = rodDiam;
            _rodScale.ScaleZ = adjustedLength + RodDiameterMm / 2;

            _rodTranslate.OffsetX = 0.0;
            _rodTranslate.OffsetY = 0.0;
            // The rod base moves down to the ball centre, and its top then meets the body bottom
            // at driftOrigin + radius.
            _rodTranslate.OffsetZ = driftOrigin - adjustedLength;

            // Sphère : repositionnée en permanence
            _rodEndBall.Radius = ballRad;
            _rodEndBall.Center = new Point3D(0.0, 0.0, driftOrigin - adjustedLength);
        }
        private void UpdateRootTransform()
        {
            _rootTranslate.OffsetX = TranslateX;
            _rootTranslate.OffsetY = TranslateY;
            _rootTranslate.OffsetZ = TranslateZ;
        }
    }
}
