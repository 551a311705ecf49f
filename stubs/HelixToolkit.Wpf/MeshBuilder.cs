// Stand-in for HelixToolkit.Wpf's MeshBuilder: gathers triangles (triangles, quads, polygons, cylinders,
// spheres, arrows) into a MeshGeometry3D.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class MeshBuilder
    {
        private readonly Point3DCollection positions = new Point3DCollection();
        private readonly Int32Collection indices = new Int32Collection();

        /// <summary>
        /// This builder never makes normals or texture coordinates and ignores all three flags,
        /// while HelixToolkit's MeshBuilder fills both in by default.
        /// </summary>
        public MeshBuilder() : this(true, true, false)
        {
        }

        /// <summary>Normals and texture coordinates are left to WPF, which derives them.</summary>
        public MeshBuilder(bool generateNormals, bool generateTextureCoordinates, bool tangentSpace)
        {
        }

        public void AddTriangle(Point3D p0, Point3D p1, Point3D p2)
        {
            int i = positions.Count;
            positions.Add(p0);
            positions.Add(p1);
            positions.Add(p2);
            indices.Add(i);
            indices.Add(i + 1);
            indices.Add(i + 2);
        }

        public void AddQuad(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
        {
            AddTriangle(p0, p1, p2);
            AddTriangle(p2, p3, p0);
        }

        /// <summary>A convex polygon, as a fan from its first point.</summary>
        public void AddPolygon(IList<Point3D> points)
        {
            for (int i = 1; i + 1 < points.Count; i++)
            {
                AddTriangle(points[0], points[i], points[i + 1]);
            }
        }

        /// <summary>A closed tube of the given diameter from p1 to p2, with thetaDiv sides.</summary>
        public void AddCylinder(Point3D p1, Point3D p2, double diameter, int thetaDiv)
        {
            AddCone(p1, p2, diameter / 2, diameter / 2, thetaDiv);
        }

        /// <summary>The same tube, with its end at p1 and/or p2 closed only when asked.</summary>
        public void AddCylinder(Point3D p1, Point3D p2, double diameter, int thetaDiv, bool cap1, bool cap2)
        {
            AddCone(p1, p2, diameter / 2, diameter / 2, thetaDiv, cap1, cap2);
        }

        public void AddSphere(Point3D center, double radius, int thetaDiv = 20, int phiDiv = 10)
        {
            Func<int, int, Point3D> at = (t, p) =>
            {
                double theta = 2 * Math.PI * t / thetaDiv, phi = Math.PI * p / phiDiv;
                return new Point3D(center.X + radius * Math.Sin(phi) * Math.Cos(theta),
                    center.Y + radius * Math.Sin(phi) * Math.Sin(theta), center.Z + radius * Math.Cos(phi));
            };
            for (int p = 0; p < phiDiv; p++)
            {
                for (int t = 0; t < thetaDiv; t++)
                {
                    AddQuad(at(t, p), at(t, p + 1), at(t + 1, p + 1), at(t + 1, p));
                }
            }
        }

        /// <summary>A shaft of the given diameter ending in a cone headLength diameters long.</summary>
        public void AddArrow(Point3D point1, Point3D point2, double diameter, double headLength = 3, int thetaDiv = 18)
        {
            var dir = point2 - point1;
            double length = dir.Length, head = Math.Min(diameter * headLength, length);
            dir.Normalize();
            var neck = point2 - dir * head;
            AddCone(point1, neck, diameter / 2, diameter / 2, thetaDiv);
            AddCone(neck, point2, diameter, 0, thetaDiv);
        }

        public void Append(MeshBuilder other)
        {
            int offset = positions.Count;
            foreach (var p in other.positions) positions.Add(p);
            foreach (var i in other.indices) indices.Add(i + offset);
        }

        public MeshGeometry3D ToMesh(bool freeze = false)
        {
            var mesh = new MeshGeometry3D { Positions = positions.Clone(), TriangleIndices = indices.Clone() };
            if (freeze) mesh.Freeze();
            return mesh;
        }

        private void AddCone(Point3D p1, Point3D p2, double r1, double r2, int thetaDiv, bool cap1 = true, bool cap2 = true)
        {
            var axis = p2 - p1;
            axis.Normalize();
            var u = Vector3D.CrossProduct(axis, Math.Abs(axis.Z) < 0.9 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0));
            u.Normalize();
            var v = Vector3D.CrossProduct(axis, u);
            Func<Point3D, double, int, Point3D> ring = (c, r, i) =>
            {
                double a = 2 * Math.PI * i / thetaDiv;
                return c + (u * Math.Cos(a) + v * Math.Sin(a)) * r;
            };
            for (int i = 0; i < thetaDiv; i++)
            {
                AddQuad(ring(p1, r1, i), ring(p1, r1, i + 1), ring(p2, r2, i + 1), ring(p2, r2, i));
                if (cap1) AddTriangle(p1, ring(p1, r1, i + 1), ring(p1, r1, i));
                if (cap2) AddTriangle(p2, ring(p2, r2, i), ring(p2, r2, i + 1));
            }
        }
    }
}
