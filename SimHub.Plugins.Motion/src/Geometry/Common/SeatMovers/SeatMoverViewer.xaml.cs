/*
 * A WPF control that draws a 3D preview of a seat mover in a Helix viewport and can save that view
 * as a PNG image. Setting Geometry rebuilds the whole scene through UpdateView: a direction arrow,
 * one view per actuator, a floor under the actuators, dimension lines with labels, and the top
 * platform. Weak handlers on the geometry's events redraw the floor and the L1 line when motors
 * move. ShowDimensions adds or removes the lines, labels and arrow, and passes the flag on to the
 * actuator and platform views.
 */
using HelixToolkit.Wpf;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using TaltaZa.Extensions;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;

namespace SimHub.Plugins.Motion.Geometry.Common.SeatMovers
{
  /// <summary>
  /// Interaction logic for SeatMoverViewer.xaml
  /// </summary>
  public partial class SeatMoverViewer : UserControl, IComponentConnector
	{
		/// <summary>
		/// Four line and label pairs, made again on every rebuild; they are in the scene only while
		/// dimensions are shown.
		/// </summary>
		BillboardTextVisual3D L1Billboard = null;
		BillboardTextVisual3D L2Billboard = null;
		BillboardTextVisual3D L4Billboard = null;
		BillboardTextVisual3D L5Billboard = null;
		LinesVisual3D L1linesVisual3D = null;
		LinesVisual3D L2linesVisual3D = null;
		LinesVisual3D L4linesVisual3D = null;
		LinesVisual3D L5linesVisual3D = null;

    /// <summary>
    /// Content of the single ModelVisual3D that the constructor adds; every rebuild clears this
    /// group and fills it again.
    /// </summary>
    private Model3DGroup view = null;
    private GeometryModel3D floor = null;


    /// <summary>
    /// Any new Geometry value rebuilds the whole scene, not just part of it.
    /// </summary>
    public static readonly DependencyProperty GeometryProperty =
        DependencyProperty.Register("Geometry", typeof(ISeatMoverSettings), typeof(SeatMoverViewer),
          new PropertyMetadata(null, (d, e) => (d as SeatMoverViewer).UpdateView()));

    public ISeatMoverSettings Geometry
    {
      get => (ISeatMoverSettings)GetValue(GeometryProperty);
      set => SetValue(GeometryProperty, value);
    }


    /// <summary>
    /// Defaults to false, so dimensions stay hidden until this is set.
    /// </summary>
    public static readonly DependencyProperty ShowDimensionsProperty =
      DependencyProperty.Register("ShowDimensions", typeof(bool), typeof(SeatMoverViewer),
        new PropertyMetadata(false, (d, e) => (d as SeatMoverViewer).UpdateDimensionsVisibility()));

    public bool ShowDimensions
    {
      get => (bool)GetValue(ShowDimensionsProperty);
      set => SetValue(ShowDimensionsProperty, value);
    }

    /// <summary>
    /// Filled by UpdateView in actuator index order; the L1 line joins entries 0 and 1, so at least
    /// two actuators are needed.
    /// </summary>
    private List<IActuatorView> rotaryMotorViews = new List<IActuatorView>();

     private Model3D directionArrow = null;
    private SeatMoverTopPlatFormView topPlatform = null;

    public SeatMoverViewer()
    {
      InitializeComponent();
      // Init camera
      helixViewportMotorView.Camera = new PerspectiveCamera()
      {
        Position = new Point3D(5.46027950179113, -12.1718810574438, 10.0769839223923),
        LookDirection = new Vector3D(-5.46027950179113, 12.1718810574438, -10.0769839223923),
        UpDirection = new Vector3D(-0.246700668638786, 0.549937268683436, 0.797939709881759),
        FieldOfView = 45
      };

      // Create Model group
      view = new Model3DGroup();

      ModelVisual3D modelVisual3D = new ModelVisual3D()
      {
        Content = view
      };

      helixViewportMotorView.Children.Add(modelVisual3D);
    }

    private void UpdateView()
    {
      // Create visual rotarymotors

      rotaryMotorViews.Clear();

      // The lines are still null before the first build, so old dimensions are only removed from
      // an earlier build.
      if (L1linesVisual3D != null)
      {
        RemoveDimensions();
      }

      view.Children.Clear();
      // Drops every billboard in the viewport so labels from an earlier build don't pile up.
      helixViewportMotorView.Children.RemoveAll(i => i is BillboardTextVisual3D);

      


      // Create direction arrow
      directionArrow = RenderingHelpers.CreateArrowModel(Colors.Red, new Vector3D(0, 400, 0), 5, 30);
      // The translation is half of the 400-unit arrow vector, moving the arrow back 200 along Y.
      directionArrow.Transform = new TranslateTransform3D(0, -200, 0);
      view.Children.Add(directionArrow);

      for (int i = 0; i < this.Geometry.GetActuatorCount(); i++)
      {
        IActuator a = Geometry.GetActuator(i);
        rotaryMotorViews.Add(a.CreateView(view, helixViewportMotorView, ShowDimensions, false));
      }

      // Create lines
      L1linesVisual3D = new LinesVisual3D() { Color = Colors.Orange };
      L2linesVisual3D = new LinesVisual3D() { Color = Colors.Orange };
      L4linesVisual3D = new LinesVisual3D() { Color = Colors.Orange };
      L5linesVisual3D = new LinesVisual3D() { Color = Colors.Orange };

      // Create labels
      L1Billboard = RenderingHelpers.CreateDimensionBillBoard("L1");
      L2Billboard = RenderingHelpers.CreateDimensionBillBoard("L2");
      L4Billboard = RenderingHelpers.CreateDimensionBillBoard("L4");
      L5Billboard = RenderingHelpers.CreateDimensionBillBoard("L5");

      // Run after the loop because the floor and the L1 line read the actuator views just created.
      UpdateFloor();
      UpdateMotorToMotorSizeLabels();

      // Add events 
       WeakEventManager<ISeatMoverSettings, EventArgs>.AddHandler
        (Geometry, "MotorPositionUpdated", (s, e) =>
        {
          UpdateFloor();
          UpdateMotorToMotorSizeLabels();
        });

      WeakEventManager<ISeatMoverSettings, EventArgs>.AddHandler
            (Geometry, "SimulationUpdated", (s, e) =>
            {
              UpdateTopLinksDimensionsLabels(false);
            });

      // Update all
      topPlatform = new SeatMoverTopPlatFormView(Geometry, view, helixViewportMotorView);
      UpdateDimensionsVisibility();
    }

    private void UpdateMotorToMotorSizeLabels()
    {
      UpdateSizeLabelPosition(rotaryMotorViews[0], rotaryMotorViews[1], L1linesVisual3D, L1Billboard);
    }
    private void UpdateDimensionsVisibility()
    {
      // ShowDimensions can change before any geometry is set, and the scene objects used below
      // don't exist yet.
      if (Geometry == null) return;

      if (ShowDimensions)
      {
        AddDimensions();
      }
      else
        RemoveDimensions();

      // Each actuator view shows or hides its own labels to match.
      foreach (IActuatorView arm in rotaryMotorViews)
      {
        arm.LabelVisibility = ShowDimensions;
      }
      topPlatform.ShowDimensions = ShowDimensions;
    }


    private void AddDimensions()
    {
      // Removing first means repeated calls never add the same child twice. This includes the
      // arrow that UpdateView already added.
      RemoveDimensions();

      helixViewportMotorView.Children.Add(L1linesVisual3D);
      helixViewportMotorView.Children.Add(L2linesVisual3D);
      helixViewportMotorView.Children.Add(L4linesVisual3D);
      helixViewportMotorView.Children.Add(L5linesVisual3D);



      // Billboards go to the front of the children list rather than the end; because each insert
      // is at 0, L5 ends up first.
      helixViewportMotorView.Children.Insert(0, L1Billboard);
      helixViewportMotorView.Children.Insert(0, L2Billboard);
      helixViewportMotorView.Children.Insert(0, L4Billboard);
      helixViewportMotorView.Children.Insert(0, L5Billboard);


      // The direction arrow is only shown together with the dimensions, and RemoveDimensions takes
      // it away again.
      view.Children.Add(directionArrow);
    }

    private void RemoveDimensions()
    {
      helixViewportMotorView.Children.Remove(L1linesVisual3D);
      helixViewportMotorView.Children.Remove(L2linesVisual3D);
      helixViewportMotorView.Children.Remove(L4linesVisual3D);
      helixViewportMotorView.Children.Remove(L5linesVisual3D);

      helixViewportMotorView.Children.Remove(L1Billboard);
      helixViewportMotorView.Children.Remove(L2Billboard);
      helixViewportMotorView.Children.Remove(L4Billboard);
      helixViewportMotorView.Children.Remove(L5Billboard);
  
      view.Children.Remove(directionArrow);
    }

    private void UpdateFloor()
    {
      List<Point3D> points = new List<Point3D>();
      
      // Replaces the previous floor, so repeated motor updates don't stack floors.
      if (this.floor != null)
        view.Children.Remove(this.floor);



       // The outline is the floor points of every actuator view, in actuator order.
       foreach (IActuatorView mv in rotaryMotorViews)
      {
        points.AddAll(mv.GetFloorPoints());
      }

      double extrudeLength = 20;
      // The negative length makes the slab 20 units thick.
      var floorMesh = RenderingHelpers.ExtrudePolygon(points, -extrudeLength);

      MaterialGroup grp = new MaterialGroup();
      // Dark grey at 0.8 opacity, also used as the back material so the floor can be seen from
      // below.
      grp.Children.Add(new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(40, 40, 40)) {  Opacity = 0.8 }));
      grp.Children.Add(new SpecularMaterial(Brushes.White, 80));

      var floor = new GeometryModel3D()
      {
        Geometry = floorMesh,
        Material = grp,
        BackMaterial = grp
      };

      // The slab is lifted or lowered along Z by the geometry's FloorOffset.
      floor.Transform = new TranslateTransform3D(0, 0, Geometry.FloorOffset);

      view.Children.Add(floor);
      this.floor = floor;
    }

    private void UpdateTopLinksDimensionsLabels(bool reversed)
    {
    }

    private static void UpdateSizeLabelPosition(IActuatorView m1, IActuatorView m2, LinesVisual3D line, BillboardTextVisual3D label)
    {
      // Each actuator's local origin is turned into world coordinates.
      Point3D m1Pos = m1.GetAbsolutePosition(new Point3D(0, 0, 0));
      Point3D m2Pos = m2.GetAbsolutePosition(new Point3D(0, 0, 0));

      line.Points.Clear();
      line.Points.Add(m1Pos);
      line.Points.Add(m2Pos);

      Point3D p = RenderingHelpers.GetCenterPoint(m1Pos, m2Pos);
      // The label sits 40 units above the centre point so it clears the line. For example, with
      // ends at (0,0,0) and (100,0,0) and a midpoint centre, the label goes to (50,0,40).
      p.Z += 40;
      label.Position = p;
    }

    private void SHLinkButton_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new Microsoft.Win32.SaveFileDialog { FileName = "vp.png", DefaultExt = ".png", Filter = "PNG image|*.png" };
      // A cancelled dialog returns false or null, and nothing is written.
      if (dialog.ShowDialog() == true)
      {
        helixViewportMotorView.Viewport.SaveBitmap(dialog.FileName);
      }
    }
  }
}
