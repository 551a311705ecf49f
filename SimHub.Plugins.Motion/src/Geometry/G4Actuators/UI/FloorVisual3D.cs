/*
 * Draws a flat rectangular floor in a WPF 3D scene as a two-triangle mesh at a set height, with a
 * translucent material shown on both faces. Width, length and height changes rebuild the mesh
 * through UpdateGeometry, and colour and opacity changes rebuild the material through
 * UpdateMaterial. The constructor creates the single model, gives it a material, sets it as
 * Content and then builds the real geometry. Both update methods swap new frozen objects onto the
 * shared model instead of editing the old ones.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace SimHub.Plugins.Motion.Geometry.G4Actuators.UI
{
    /// <summary>
    /// Planar floor geometry shown in the 3D viewer.
    /// </summary>
    public class FloorVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty FloorWidthProperty =
            DependencyProperty.Register(
                nameof(FloorWidth),
                typeof(double),
                typeof(FloorVisual3D),
                new PropertyMetadata(2000.0, OnGeometryChanged));

        public static readonly DependencyProperty FloorLengthProperty =
            DependencyProperty.Register(
                nameof(FloorLength),
                typeof(double),
                typeof(FloorVisual3D),
                new PropertyMetadata(2000.0, OnGeometryChanged));

        public static readonly DependencyProperty ZProperty =
            DependencyProperty.Register(
                nameof(Z),
                typeof(double),
                typeof(FloorVisual3D),
                new PropertyMetadata(0.0, OnGeometryChanged));

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(
                nameof(Color),
                typeof(Color),
                typeof(FloorVisual3D),
                new PropertyMetadata(Colors.DarkOliveGreen, OnMaterialChanged));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register(
                nameof(Opacity),
                typeof(double),
                typeof(FloorVisual3D),
                new PropertyMetadata(0.8, OnMaterialChanged));

        /// <summary>
        /// The one model set as Content, which both update methods write to.
        /// </summary>
        private readonly GeometryModel3D _model;
        /// <summary>
        /// An empty frozen mesh that is only in place until UpdateGeometry in the constructor
        /// replaces it.
        /// </summary>
        private readonly MeshGeometry3D _mesh;

        public double FloorWidth
        {
            get => (double)GetValue(FloorWidthProperty);
            set => SetValue(FloorWidthProperty, value);
        }

        public double FloorLength
        {
            get => (double)GetValue(FloorLengthProperty);
            set => SetValue(FloorLengthProperty, value);
        }

        public double Z
        {
            get => (double)GetValue(ZProperty);
            set => SetValue(ZProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public FloorVisual3D()
        {
            _mesh = new MeshGeometry3D();
            _mesh.Freeze();

            _model = new GeometryModel3D
            {
                Geometry = _mesh
            };

            // This runs after the model exists, because UpdateMaterial writes to it.
            UpdateMaterial();

            Content = _model;
            UpdateGeometry();
        }

        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FloorVisual3D)d).UpdateGeometry();
        }

        private static void OnMaterialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FloorVisual3D)d).UpdateMaterial();
        }

        private void UpdateGeometry()
        {
            // Sizes are clamped to at least 1, so a zero or negative value still gives a small
            // square instead of a flat line; for example, a FloorWidth of -5 becomes 1, which
            // gives a half-extent of 0.5.
            double width = Math.Max(1.0, FloorWidth);
            double length = Math.Max(1.0, FloorLength);
            double z = Z;

            // Length runs along X and width along Y, so the default 2000 by 2000 puts the corners
            // at ±1000 on each axis.
            double halfX = length * 0.5;
            double halfY = width * 0.5;

            var builder = new MeshBuilder(false, false, false);
            var p0 = new Point3D(-halfX, -halfY, z);
            var p1 = new Point3D(halfX, -halfY, z);
            var p2 = new Point3D(halfX, halfY, z);
            var p3 = new Point3D(-halfX, halfY, z);

            // The triangles p0-p1-p2 and p2-p3-p0 share the diagonal p0-p2 and together cover the
            // rectangle, both wound counterclockwise when viewed from +Z.
            builder.AddTriangle(p0, p1, p2);
            builder.AddTriangle(p2, p3, p0);

            var mesh = builder.ToMesh(true);
            mesh.Freeze();
            _model.Geometry = mesh;
        }

        private void UpdateMaterial()
        {
            var brush = new SolidColorBrush(Color)
            {
                Opacity = Math.Max(0.0, Math.Min(Opacity, 1.0))
            };
            brush.Freeze();

            var material = new MaterialGroup();
            material.Children.Add(new DiffuseMaterial(brush));
            // A white specular layer with power 80 adds a tight highlight over the diffuse colour.
            material.Children.Add(new SpecularMaterial(Brushes.White, 80));
            material.Freeze();

            _model.Material = material;
            // The same material is used on the back face, so the floor stays visible from below.
            _model.BackMaterial = material;
        }
    }
}
