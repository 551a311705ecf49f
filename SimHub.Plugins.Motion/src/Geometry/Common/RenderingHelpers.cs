/*
 * Static helpers that build WPF 3D content through HelixToolkit. They convert System.Numerics and
 * DVector3/DMatrix4x4 values to Point3D and Matrix3D, solve small geometry tasks (triangle
 * corners, midpoints, stepping along a line, finding a height at a fixed distance), and build
 * meshes and models such as boxes, planes, cylinders, balls, arrows, extrusions and OBJ bodies. No
 * method keeps state between calls; each call returns newly built objects for the caller to place
 * in a scene. A few methods build on others: the mirrored triangle reuses ComputeTriangleVertices,
 * the X-centered box wraps CreateBox, and ExtrudePolygon fills its caps through Triangulate.
 */
using HelixToolkit.Wpf;
using log4net;
using SimHub.Plugins.Motion.Core.Maths;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    public static class RenderingHelpers
    {
        /// <summary>
        /// Binds the target's property to the source's property at path (one way), so the 3D
        /// model follows the settings.
        /// </summary>
        public static void Bind(this DependencyObject target, DependencyProperty property, object source, string path)
        {
            // Because Source is set, the path resolves against that object instead of the target's
            // DataContext, and the new binding replaces any binding already on that property.
            System.Windows.Data.BindingOperations.SetBinding(target, property, new System.Windows.Data.Binding(path) { Source = source });
        }

        /// <summary>
        /// Builds a text label that always faces the screen; a background alpha of 100 out of 255
        /// gives a translucent dark box so the white text stays readable over the model.
        /// </summary>
        public static BillboardTextVisual3D CreateDimensionBillBoard(string text)
        {
            return new BillboardTextVisual3D
            {
                Text = text,
                FontSize = 22,
                Padding = new Thickness(6, 4, 6, 4),
                Background = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0)),
                Foreground = Brushes.White
            };
        }
        /// <summary>
        /// Finds the point straight above or below point2's X and Y whose distance from point1
        /// equals distance, and returns null when no such point has a non-negative Z. Example:
        /// point1 (0,0,1), point2 (3,4,·) and distance 13 give a planar gap of 5, dz = sqrt(169 -
        /// 25) = 12, and the result (3,4,13).
        /// </summary>
        public static Point3D? ComputeZOffset(Point3D point1, Point3D point2, double distance)
        {
            // Squared distance in XY-plane
            double dxSquared = Math.Pow(point2.X - point1.X, 2);
            double dySquared = Math.Pow(point2.Y - point1.Y, 2);
            double dxyDistanceSquared = dxSquared + dySquared;

            // Check if the point is reachable at all
            if (distance * distance < dxyDistanceSquared)
            {
                // A distance shorter than the planar gap cannot reach point2's column at any
                // height, for example distance 4 against a gap of 5.
                return null; // Not reachable
            }

            // Compute difference in Z-direction (two solutions)
            double dzSquared = distance * distance - dxyDistanceSquared;
            // dz is the vertical leg of the right triangle whose hypotenuse is distance; when
            // distance equals the planar gap exactly, dz is 0 and both candidates equal point1.Z.
            double dz = Math.Sqrt(dzSquared);

            // Also: Constraint that Z cannot be negative!
            double zOffset1 = point1.Z + dz;
            double zOffset2 = point1.Z - dz;

            // Check which solution is valid
            if (zOffset1 >= 0)
            {
                // The candidate above point1 is checked first, so it is returned whenever it is
                // not below Z = 0.
                return new Point3D(point2.X, point2.Y, zOffset1);
            }
            else if (zOffset2 >= 0)
            {
                return new Point3D(point2.X, point2.Y, zOffset2);
            }
            else
            {
                // Example: point1.Z = -20 with dz = 12 gives -8 and -32, both below zero, so the
                // result is null.
                return null; // No valid position found
            }
        }
        public static Point3D ToPoint3D(this Vector3 vector3)
        {
            // Widening float to double is exact, so no precision is lost.
            return new Point3D(vector3.X, vector3.Y, vector3.Z);
        }
        public static Point3D ToPoint3D(this DVector3 vector3)
        {
            return new Point3D(vector3.X, vector3.Y, vector3.Z);
        }
        public static Vector3 ToVector3(this Point3D pos1)
        {
            // Each coordinate is narrowed to float, so values needing more precision are rounded.
            return new Vector3((float)pos1.X, (float)pos1.Y, (float)pos1.Z);
        }
        public static DVector3 ToDVector3(this Point3D pos1)
        {
            return new DVector3(pos1.X, pos1.Y, pos1.Z);
        }

        /// <summary>
        /// The point at the given distance from start, on the way to end.
        /// </summary>
        public static Point3D MoveAlongVector(this Point3D start, Point3D end, double distance)
        {
            Vector3D direction = end - start;
            direction.Normalize();
            // Normalizing gives a unit direction, so distance is measured in scene units. Example:
            // start (0,0,0), end (3,4,0) and distance 2 give direction (0.6,0.8,0) and the point
            // (1.2,1.6,0). A distance longer than start-to-end passes beyond end, and a negative
            // one goes behind start.
            return start + direction * distance;
        }
        /// <summary>
        /// Copies elements in the same order. Both types keep translation in the fourth row, so M41
        /// to M43 become Matrix3D's OffsetX, OffsetY and OffsetZ.
        /// </summary>
        public static Matrix3D ConvertToMatrixTransform3D(this Matrix4x4 matrix)
        {
            return new Matrix3D(
                 matrix.M11, matrix.M12, matrix.M13, matrix.M14,
                 matrix.M21, matrix.M22, matrix.M23, matrix.M24,
                 matrix.M31, matrix.M32, matrix.M33, matrix.M34,
                 matrix.M41, matrix.M42, matrix.M43, matrix.M44
             );
        }
        /// <summary>
        /// The same element-for-element copy for the double-precision matrix. Nothing is rounded,
        /// since Matrix3D also stores doubles.
        /// </summary>
        public static Matrix3D ConvertToMatrixTransform3D(this DMatrix4x4 matrix)
        {
            return new Matrix3D(
                 matrix.M11, matrix.M12, matrix.M13, matrix.M14,
                 matrix.M21, matrix.M22, matrix.M23, matrix.M24,
                 matrix.M31, matrix.M32, matrix.M33, matrix.M34,
                 matrix.M41, matrix.M42, matrix.M43, matrix.M44
             );
        }

        /// <summary>
        /// Not an extension method. Each double element is cast to float, so large or finely
        /// detailed values are rounded.
        /// </summary>
        public static Matrix4x4 ConvertToMatrix4x4(DMatrix4x4 matrix)
        {
            return new Matrix4x4(
                  (float)matrix.M11, (float)matrix.M12, (float)matrix.M13, (float)matrix.M14,
                  (float)matrix.M21, (float)matrix.M22, (float)matrix.M23, (float)matrix.M24,
                  (float)matrix.M31, (float)matrix.M32, (float)matrix.M33, (float)matrix.M34,
                  (float)matrix.M41, (float)matrix.M42, (float)matrix.M43, (float)matrix.M44
              );
        }

        /// <summary>
        /// Negating X mirrors the triangle across the Y axis. The top vertex stays, while the left
        /// and right vertices trade places. The set of positions matches ComputeTriangleVertices,
        /// but the points run in the opposite order, which reverses the winding.
        /// </summary>
        public static Point3D[] ComputeTriangleVerticesBottomUp(double sideLength)
        {
            return ComputeTriangleVertices(sideLength)
              .Select((Point3D i) => new Point3D(-i.X, i.Y, i.Z))
              .ToArray();
        }

        /// <summary>
        /// The arrow runs from the origin to a tip at direction, so its length equals the length of
        /// direction.
        /// </summary>
        public static Model3D CreateArrowModel(Color color, Vector3D direction, double opacity, double diameter = 0.05)
        {
            var mb = new MeshBuilder();
            // The 5.0 is HelixToolkit's head-length factor, multiplied by the diameter, so the
            // default 0.05 gives a head 0.25 long; 18 is the number of divisions around the shaft.
            mb.AddArrow(new Point3D(0, 0, 0),
                        new Point3D(direction.X, direction.Y, direction.Z),
                         diameter, 5.0, 18);

            // Only the front material is set, so faces seen from behind are not drawn.
            return new GeometryModel3D
            {
                Geometry = mb.ToMesh(),
                Material = MaterialHelper.CreateMaterial(color, opacity)
            };
        }
        public static Point3D GetCenterPoint(Point3D p1, Point3D p2)
        {
            // Computes the midpoint as p1 plus half the difference; Average at the end yields the
            // same point by halving the sum.
            return new Point3D((p2.X - p1.X) / 2 + p1.X, (p2.Y - p1.Y) / 2 + p1.Y, (p2.Z - p1.Z) / 2 + p1.Z);
        }
        public static Point3D Scale(Point3D source, double ratio = 0.1)
        {
            // Scales about the origin: with the default ratio 0.1, the point (10,20,30) becomes
            // (1,2,3).
            return new Point3D(source.X * ratio, source.Y * ratio, source.Z * ratio);
        }
        /// <summary>
        /// Compute the vertices of an equilateral triangle in 2D XY plane.
        /// The size is specified by the side length.
        /// Z constantly stays 0.0.
        /// </summary>
        /// <param name="sideLength"></param>
        /// <returns></returns>
        public static Point3D[] ComputeTriangleVertices(double sideLength)
        {
            // Get radius out of sideLength
            var radius = (sideLength / Math.Sqrt(3));

            // Angles to each point in radians
            var angles = new double[] {
                 (Math.PI / 2),          // up
                 (7 * Math.PI / 6),      // left
                 (11 * Math.PI / 6)      // right
                };

            // Compute the points
            var points = new Point3D[3];
            // The radius is the circumradius sideLength / sqrt(3), and the angles 90°, 210° and
            // 330° space the vertices evenly, counterclockwise as seen from +Z. Example:
            // sideLength sqrt(3) gives radius 1 and the points (0,1,0), (-0.866,-0.5,0) and
            // (0.866,-0.5,0), whose bottom edge is 1.732 long.
            for (int i = 0; i < 3; i++)
            {
                var x = radius * Math.Cos(angles[i]);
                var y = radius * Math.Sin(angles[i]);
                points[i] = new Point3D(x, y, 0);
            }

            return points;
        }
        /// <summary>
        /// The front cap keeps each point's own Z and the back cap adds depth to it, unlike
        /// ExtrudePolygon, which flattens the input to Z = 0.
        /// </summary>
        public static MeshGeometry3D ExtrudeShape(List<Point3D> shape, double depth)
        {
            // The first two flags switch off generation of normals and texture coordinates.
            var mesh = new MeshBuilder(false, false, false);

            int n = shape.Count;

            // Add front face (original shape)
            mesh.AddPolygon(shape);

            // Create back face by offsetting in +Z
            var backFace = new List<Point3D>();
            foreach (var p in shape)
            {
                backFace.Add(new Point3D(p.X, p.Y, p.Z + depth));
            }
            mesh.AddPolygon(backFace);

            // Create side faces
            for (int i = 0; i < n; i++)
            {
                // The modulo closes the outline. With four points, side 3 joins the last point
                // back to the first, giving one quad per edge and n quads in total.
                int next = (i + 1) % n;

                var frontA = shape[i];
                var frontB = shape[next];
                var backB = backFace[next];
                var backA = backFace[i];

                // Add quad for the side face
                mesh.AddQuad(frontA, frontB, backB, backA);
            }

            return mesh.ToMesh();
        }

        /// <summary>
        /// Builds a square of side size, centered on the origin in the plane Z = z; the triangles
        /// p0-p1-p2 and p2-p3-p0 run counterclockwise as seen from +Z.
        /// </summary>
        public static GeometryModel3D CreateSquarePlane(double size, Color color, double opacity = 0.5, double z = 0)
        {
            var mesh = new MeshBuilder();
            Point3D p0 = new Point3D(-size / 2, -size / 2, z);
            Point3D p1 = new Point3D(size / 2, -size / 2, z);
            Point3D p2 = new Point3D(size / 2, size / 2, z);
            Point3D p3 = new Point3D(-size / 2, size / 2, z);
            mesh.AddTriangle(p0, p1, p2);
            mesh.AddTriangle(p2, p3, p0);
            var brush = new SolidColorBrush(color) { Opacity = opacity };
            // Freezing makes the brush unchangeable, so WPF can skip change tracking and use it
            // across threads.
            brush.Freeze();
            var material = new MaterialGroup();
            material.Children.Add(new DiffuseMaterial(brush));
            // The white specular layer with power 80 adds a small, sharp highlight over the
            // diffuse colour.
            material.Children.Add(new SpecularMaterial(Brushes.White, 80));
            // Using the same material as BackMaterial keeps the plane visible from below as well
            // as from above.
            return new GeometryModel3D(mesh.ToMesh(), material) { BackMaterial = material };
        }
        public static GeometryModel3D CreateRectanglePlane(Point3D bottomLeft, Point3D topRight, Color color, double opacity = 0.5)
        {
            var mesh = new MeshBuilder();
            Point3D p0 = new Point3D(bottomLeft.X, bottomLeft.Y, bottomLeft.Z);   // Bottom-left
            Point3D p1 = new Point3D(topRight.X, bottomLeft.Y, bottomLeft.Z);     // Bottom-right
            // p1 takes its Z from bottomLeft, while p2 and p3 take theirs from topRight, so
            // differing Z values tilt the rectangle along Y. For example, bottomLeft (0,0,0) and
            // topRight (2,1,1) give the corners (0,0,0), (2,0,0), (2,1,1) and (0,1,1).
            Point3D p2 = new Point3D(topRight.X, topRight.Y, topRight.Z);         // Top-right
            Point3D p3 = new Point3D(bottomLeft.X, topRight.Y, topRight.Z);       // Top-left

            // Create two triangles to form the rectangle
            mesh.AddTriangle(p0, p1, p2);  // First triangle
            mesh.AddTriangle(p2, p3, p0);  // Second triangle

            var brush = new SolidColorBrush(color) { Opacity = opacity };
            brush.Freeze();
            var material = new MaterialGroup();
            material.Children.Add(new DiffuseMaterial(brush));
            material.Children.Add(new SpecularMaterial(Brushes.White, 80));

            // Return the geometry model for the rectangle
            return new GeometryModel3D(mesh.ToMesh(), material) { BackMaterial = material };
        }
        /// <summary>
        /// Parses OBJ bytes with HelixToolkit's ObjReader from an in-memory stream. It then gives
        /// each top-level GeometryModel3D the one shared material on both sides; models nested
        /// inside child groups keep the materials from the file.
        /// </summary>
        public static Model3DGroup LoadBodyFromRessourceObj(Material material, byte[] ressource)
        {
            Model3DGroup body;
            // Load body
            var reader = new ObjReader();
            using (var stream = new MemoryStream(ressource))
            {
                body = reader.Read(stream);

                // Set all GeometryModel3D materials to the specified material
                foreach (var model in body.Children.OfType<GeometryModel3D>())
                {
                    model.Material = material;
                    model.BackMaterial = material;
                }
            }

            return body;
        }
        /// <summary>
        /// The default thetaDiv of 6 splits the circumference into six segments, so the cylinder
        /// looks like a hexagonal prism. Setting the material on both sides keeps it visible from
        /// either side.
        /// </summary>
        public static Model3D CreateCylinderModel(Color color, Point3D p1, Point3D p2, double radius, int thetaDiv = 6)
        {
            var mb = new MeshBuilder();
            mb.AddCylinder(p1, p2, radius, thetaDiv);
            Material material = MaterialHelper.CreateMaterial(color);
            return new GeometryModel3D
            {
                Geometry = mb.ToMesh(),
                Material = material,
                BackMaterial = material
            };
        }
        /// <summary>
        /// Works like the overload above, but takes a caller-supplied material, which can be shared
        /// among many models, and has no default division count.
        /// </summary>
        public static Model3D CreateCylinderModel(Material material, Point3D p1, Point3D p2, double radius, int thetaDiv)
        {
            var mb = new MeshBuilder();
            mb.AddCylinder(p1, p2, radius, thetaDiv);
            return new GeometryModel3D
            {
                Geometry = mb.ToMesh(),
                Material = material,
                BackMaterial = material
            };
        }

        public static GeometryModel3D CreateBallModel(Color color, Point3D center, double diameter, int thetaDiv)
        {
            var mb = new MeshBuilder();
            // AddSphere takes a radius, hence half the diameter. thetaDiv sets the divisions
            // around the sphere, and 32 fixes the divisions from pole to pole.
            mb.AddSphere(center, diameter / 2, thetaDiv, 32);
            var material = HelixToolkit.Wpf.MaterialHelper.CreateMaterial(color);
            // No BackMaterial is set, so faces seen from inside are not drawn.
            return new GeometryModel3D
            {
                Geometry = mb.ToMesh(),
                Material = material,
            };
        }
        /// <summary>
        /// CreateBox centers the box on the origin. Lifting it by half its bounds height plus
        /// initialPosion.Y puts its bottom face at initialPosion.Y, while X and Z stay centered on
        /// initialPosion. Example: height 2 at the default position spans Y 0 to 2.
        /// </summary>
        public static Model3DGroup CreateXCenteredBox(double width, double height, double depth, Brush brush, Vector3 initialPosion = default)
        {
            // The translation sits on the inner box, so a caller can set the group's own Transform
            // without undoing this lift.
            var group = new Model3DGroup();
            var box = CreateBox(width, height, depth, brush);
            group.Children.Add(box);
            box.Transform = new TranslateTransform3D(initialPosion.X, box.Bounds.SizeY / 2 + initialPosion.Y, initialPosion.Z);
            return group;
        }
        /// <summary>
        /// Builds the box from eight shared corners and twelve triangles centered on the origin.
        /// Each face's triangles run counterclockwise as seen from outside, so normals point
        /// outward; for example, 0, 2, 1 on the back face gives a normal along -Z. Only Material is
        /// set, so inner faces are not drawn.
        /// </summary>
        public static GeometryModel3D CreateBox(double width, double height, double depth, Brush brush)
        {
            var mesh = new MeshGeometry3D();

            // Define the corners of the cube
            double x = width / 2;
            double y = height / 2;
            double z = depth / 2;

            mesh.Positions = new Point3DCollection
            {
                new Point3D(-x, -y, -z), // 0
                new Point3D(x, -y, -z),  // 1
                new Point3D(x, y, -z),   // 2
                new Point3D(-x, y, -z),  // 3
                new Point3D(-x, -y, z),  // 4
                new Point3D(x, -y, z),   // 5
                new Point3D(x, y, z),    // 6
                new Point3D(-x, y, z)    // 7
            };

            // Decide which way you want the solid normals to look
            mesh.TriangleIndices = new Int32Collection
            {
                0, 2, 1, 0, 3, 2, // Back
                4, 5, 6, 4, 6, 7, // Front
                0, 1, 5, 0, 5, 4, // Bottom
                2, 3, 7, 2, 7, 6, // Top
                3, 0, 4, 3, 4, 7, // Left
                1, 2, 6, 1, 6, 5  // Right
            };

            return new GeometryModel3D
            {
                Geometry = mesh,
                Material = MaterialHelper.CreateMaterial(brush)
            };
        }
        /// <summary>
        /// Discards each point's Z, placing the front cap at Z = 0 and the back cap at Z = depth,
        /// so only X and Y of the input matter.
        /// </summary>
        public static MeshGeometry3D ExtrudePolygon(List<Point3D> polygon, double depth)
        {
            var mesh = new MeshBuilder(false, false, false);

            int n = polygon.Count;

            // Assumes all points are in the same X-Y plane
            // Depth is along the Z-axis

            // Build front face (original polygon)
            var front = new List<Point3D>();
            var back = new List<Point3D>();

            for (int i = 0; i < n; i++)
            {
                var p = polygon[i];
                front.Add(new Point3D(p.X, p.Y, 0));
                back.Add(new Point3D(p.X, p.Y, depth));
            }

            // Side quads
            for (int i = 0; i < n; i++)
            {
                // For an outline listed counterclockwise as seen from +Z, the quad order front[i],
                // front[next], back[next] gives side faces whose normals point outward.
                int next = (i + 1) % n;

                // Quad from front[i], front[next], back[next], back[i]
                mesh.AddQuad(front[i], front[next], back[next], back[i]);
            }

            // Simple fan-triangulation for front and back face (for convex polygons)
            var triangles = Triangulate(polygon);
            // Reversing the index order on the front cap makes it face -Z, away from the back cap,
            // which keeps the Triangulate order and faces +Z. With fewer than three points,
            // Triangulate returns nothing and no caps are built.
            foreach (var tri in triangles)
            {
                // Front face (reverse winding for outward normal)
                mesh.AddTriangle(front[tri[2]], front[tri[1]], front[tri[0]]);

                // Back face (normal winding)
                mesh.AddTriangle(back[tri[0]], back[tri[1]], back[tri[2]]);
            }

            return mesh.ToMesh();
        }

        private static List<int[]> Triangulate(List<Point3D> points)
        {
            // Simple fan triangulation assuming convex polygon
            var triangles = new List<int[]>();
            // Fans out from vertex 0, giving n - 2 triangles: five points give (0,1,2), (0,2,3)
            // and (0,3,4).
            for (int i = 1; i < points.Count - 1; i++)
            {
                triangles.Add(new int[] { 0, i, i + 1 });
            }
            return triangles;
        }

        internal static Point3D Average(Point3D floorProjection1, Point3D floorProjection2)
        {
            // Halves the sum of each coordinate, the same midpoint GetCenterPoint returns.
            return new Point3D(
                (floorProjection1.X + floorProjection2.X) / 2.0,
                (floorProjection1.Y + floorProjection2.Y) / 2.0,
                (floorProjection1.Z + floorProjection2.Z) / 2.0);
        }
    }
}
