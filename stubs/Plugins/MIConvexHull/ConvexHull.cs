// Replacement for MIConvexHull (not served by any registry), written from its callers in src/ClusterEngine.cs:
// a 3D convex hull by incremental construction, with the vertex and face types that the callers derive from.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    public abstract class ConvexFace<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>
    {
        /// <summary>
        /// Faces here have no Adjacency array, which MIConvexHull's faces also fill.
        /// </summary>
        public TVertex[] Vertices { get; set; }
        public double[] Normal { get; set; }
    }

    public abstract class TriangulationCell<TVertex, TCell> : ConvexFace<TVertex, TCell> where TVertex : IVertex where TCell : ConvexFace<TVertex, TCell> { }

    public class ConvexHull<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
    {
        public IEnumerable<TVertex> Points { get; internal set; }
        public IEnumerable<TFace> Faces { get; internal set; }
    }

    public static class ConvexHull
    {
        const double Epsilon = 1e-9;

        // The hull of points in three dimensions; faces are triangles wound so that their normals point outwards.
        // Points that all lie in one plane have no hull: it is empty.
        public static ConvexHull<TVertex, TFace> Create<TVertex, TFace>(IList<TVertex> data, object config)
            where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
        {
            // Only the first three coordinates of each Position are used and config is ignored.
            // MIConvexHull works in any dimension and takes its tolerances from that config.
            List<int[]> faces = Build(data.Select(v => v.Position).ToList());
            List<TVertex> points = new List<TVertex>();
            foreach (int i in faces.SelectMany(f => f).Distinct()) points.Add(data[i]);
            List<TFace> result = faces.Select(f => new TFace
            {
                Vertices = new[] { data[f[0]], data[f[1]], data[f[2]] },
                Normal = Normalised(Normal(data[f[0]].Position, data[f[1]].Position, data[f[2]].Position))
            }).ToList();
            return new ConvexHull<TVertex, TFace> { Points = points, Faces = result };
        }

        static double[] Sub(double[] a, double[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
        static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
        static double[] Cross(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }
        static double[] Normal(double[] a, double[] b, double[] c) { return Cross(Sub(b, a), Sub(c, a)); }
        static double[] Normalised(double[] n) { double m = Math.Sqrt(Dot(n, n)); return m == 0 ? n : new[] { n[0] / m, n[1] / m, n[2] / m }; }

        static List<int[]> Build(List<double[]> p)
        {
            List<int[]> faces = new List<int[]>();
            int n = p.Count;
            if (n < 4) return faces;
            // a first tetrahedron of four points that are not in one plane
            int a = 0, b = -1, c = -1, d = -1;
            for (int i = 1; i < n && b < 0; i++) if (Dot(Sub(p[i], p[a]), Sub(p[i], p[a])) > Epsilon) b = i;
            if (b < 0) return faces;
            for (int i = 1; i < n && c < 0; i++)
            {
                double[] cr = Cross(Sub(p[b], p[a]), Sub(p[i], p[a]));
                if (Dot(cr, cr) > Epsilon) c = i;
            }
            if (c < 0) return faces;
            for (int i = 1; i < n && d < 0; i++)
                if (Math.Abs(Dot(Normal(p[a], p[b], p[c]), Sub(p[i], p[a]))) > Epsilon) d = i;
            if (d < 0) return faces;
            double[] centre = new double[3];
            foreach (int i in new[] { a, b, c, d }) for (int k = 0; k < 3; k++) centre[k] += p[i][k] / 4;
            Action<int, int, int> add = (x, y, z) =>
            {
                if (Dot(Normal(p[x], p[y], p[z]), Sub(centre, p[x])) > 0) faces.Add(new[] { x, z, y });
                else faces.Add(new[] { x, y, z });
            };
            add(a, b, c); add(a, b, d); add(a, c, d); add(b, c, d);

            for (int i = 0; i < n; i++)
            {
                if (i == a || i == b || i == c || i == d) continue;
                List<int[]> visible = faces.Where(f => Dot(Normal(p[f[0]], p[f[1]], p[f[2]]), Sub(p[i], p[f[0]])) > Epsilon).ToList();
                if (visible.Count == 0) continue;
                HashSet<(int, int)> edges = new HashSet<(int, int)>();
                foreach (int[] f in visible)
                    for (int k = 0; k < 3; k++) edges.Add((f[k], f[(k + 1) % 3]));
                foreach (int[] f in visible) faces.Remove(f);
                // the horizon: edges of visible faces whose twin belongs to a face that stays
                foreach ((int u, int v) in edges)
                    if (!edges.Contains((v, u))) faces.Add(new[] { u, v, i });
            }
            return faces;
        }
    }
}
