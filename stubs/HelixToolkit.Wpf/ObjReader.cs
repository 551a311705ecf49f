// Stand-in for HelixToolkit.Wpf's ObjReader: reads the vertices and faces of a Wavefront .obj stream
// into a Model3DGroup, one GeometryModel3D per group/object (faces are fanned into triangles).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace HelixToolkit.Wpf
{
    public class ObjReader
    {
        public ObjReader(Dispatcher dispatcher = null)
        {
        }

        public Model3DGroup Read(Stream stream)
        {
            var group = new Model3DGroup();
            var vertices = new List<Point3D>();
            MeshGeometry3D mesh = null;
            var material = new DiffuseMaterial(Brushes.Gray);
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Trim().Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0)
                        continue;
                    // Only v, g, o and f lines are read, so every part is gray. HelixToolkit's
                    // reader also applies normals, texture coordinates and usemtl/mtllib
                    // materials.
                    switch (parts[0])
                    {
                        case "v":
                            vertices.Add(new Point3D(Parse(parts[1]), Parse(parts[2]), Parse(parts[3])));
                            break;
                        case "g":
                        case "o":
                            mesh = null;
                            break;
                        case "f":
                            if (mesh == null)
                            {
                                mesh = new MeshGeometry3D();
                                group.Children.Add(new GeometryModel3D(mesh, material) { BackMaterial = material });
                            }
                            var first = mesh.Positions.Count;
                            for (int i = 1; i < parts.Length; i++)
                            {
                                var index = int.Parse(parts[i].Split('/')[0], CultureInfo.InvariantCulture);
                                mesh.Positions.Add(vertices[index > 0 ? index - 1 : vertices.Count + index]);
                            }
                            for (int i = first + 1; i < mesh.Positions.Count - 1; i++)
                            {
                                mesh.TriangleIndices.Add(first);
                                mesh.TriangleIndices.Add(i);
                                mesh.TriangleIndices.Add(i + 1);
                            }
                            break;
                    }
                }
            }
            return group;
        }

        private static double Parse(string value) => double.Parse(value, CultureInfo.InvariantCulture);
    }
}
