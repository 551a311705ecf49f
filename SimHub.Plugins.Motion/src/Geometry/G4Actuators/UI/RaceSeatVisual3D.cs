/*
 * Builds a 3D race seat from an OBJ mesh stored in resources, paints it translucent light blue,
 * and places it in the world through one persistent translation. The constructor reads, shifts,
 * turns and scales the mesh once. After that, only TranslateX, TranslateY and TranslateZ change,
 * each through OnTransformChanged, which rewrites the offsets of that same translation.
 */
using HelixToolkit.Wpf;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    public class RaceSeatVisual3D : UIElement3D
    {
        #region Transform (translation du siège à la position logique)
        private readonly TranslateTransform3D _rootTranslate;

        public static readonly DependencyProperty TranslateXProperty =
            DependencyProperty.Register(nameof(TranslateX), typeof(double), typeof(RaceSeatVisual3D), new PropertyMetadata(0.0, OnTransformChanged));

        public static readonly DependencyProperty TranslateYProperty =
            DependencyProperty.Register(nameof(TranslateY), typeof(double), typeof(RaceSeatVisual3D), new PropertyMetadata(0.0, OnTransformChanged));

        public static readonly DependencyProperty TranslateZProperty =
            DependencyProperty.Register(nameof(TranslateZ), typeof(double), typeof(RaceSeatVisual3D), new PropertyMetadata(0.0, OnTransformChanged));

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

        public RaceSeatVisual3D()
        {
            // On fixe le transform une fois pour toutes, il ne sera plus recréé
            _rootTranslate = new TranslateTransform3D();
            Transform = _rootTranslate;

            ObjReader reader = new ObjReader();
            // One material covers every part, front and back, so faces stay visible from either
            // side. Its brush opacity of 0.4 lets parts behind the seat show through.
            Material materiel = new DiffuseMaterial(
                new SolidColorBrush(Colors.LightBlue)
                {
                    Opacity = 0.4
                });
            using (MemoryStream input = new MemoryStream(Ressources.Help.RaceSeat))
            {
                var model = reader.Read(input);

                // Only direct GeometryModel3D children of the group that was read get the
                // material; models nested deeper are not reached by this loop.
                foreach (var geom in model.Children.OfType<GeometryModel3D>())
                {
                    geom.Material = materiel;
                    geom.BackMaterial = materiel;
                }

                Model3DGroup modelGroup = new Model3DGroup();
                Model3DGroup modelgrp = new Model3DGroup();

                var scaleFactor = 240;
                // A Transform3DGroup applies its children in order: the shift, then the -180
                // degree turn about Z, then the uniform scale of 240. So the model point (4.44,
                // 0.14, 0.5) lands on the seat origin. Keeping the shift first means its offsets
                // are measured in unscaled model units.
                var grpTransform = new Transform3DGroup();
                var transform = new TranslateTransform3D();
                transform.OffsetX = -4.44;
                transform.OffsetY = -0.14;
                transform.OffsetZ = -0.5;
                grpTransform.Children.Add(transform);

                var RotateTransform = new RotateTransform3D();
                RotateTransform.Rotation = new AxisAngleRotation3D()
                {
                    Angle = -180,
                    Axis = new Vector3D(0, 0, 1)
                };
                grpTransform.Children.Add(RotateTransform);

                grpTransform.Children.Add(new ScaleTransform3D(scaleFactor, scaleFactor, scaleFactor));

                modelgrp.Transform = grpTransform;
                modelgrp.Children.Add(model);

                modelGroup.Children.Add(modelgrp);
                Visual3DModel = modelGroup;
            }

            // Property callbacks do not run for default values, so this call writes the initial
            // offsets into the translation.
            UpdateRootTransform();
        }

        private static void OnTransformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((RaceSeatVisual3D)d).UpdateRootTransform();


        /// <summary>
        /// Changes the transform created in the constructor instead of replacing it, so the
        /// Transform assignment made there stays in effect.
        /// </summary>
        private void UpdateRootTransform()
        {
            _rootTranslate.OffsetX = TranslateX;
            _rootTranslate.OffsetY = TranslateY;
            _rootTranslate.OffsetZ = TranslateZ;
        }
        #endregion
    }
}
