// Stand-in for the ConcaveHull library's Hull (ConcaveHullZeroGC): setConvexHull fills hull_edges with the convex hull of the
// nodes as a closed chain of edges (monotone chain); the concave refinement is not done.
using System.Collections.Generic;
using System.Linq;

namespace ConcaveHullZeroGC
{
    public static partial class Hull
    {
        public static List<Node> unused_nodes = new List<Node>();
        public static List<Line> hull_edges = new List<Line>();
        public static List<Line> hull_concave_edges = new List<Line>();

        public static void setConvexHull(List<Node> nodes)
        {
            unused_nodes.Clear();
            unused_nodes.AddRange(nodes);
            hull_edges.Clear();
            List<Node> sorted = nodes.OrderBy(n => n.x).ThenBy(n => n.y).ToList();
            if (sorted.Count < 3)
            {
                return;
            }

            List<Node> hull = new List<Node>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (Node node in sorted)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], node) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }

                    hull.Add(node);
                }

                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }

            for (int i = 0; i < hull.Count; i++)
            {
                hull_edges.Add(new Line(hull[i], hull[(i + 1) % hull.Count]));
                unused_nodes.Remove(hull[i]);
            }
        }

        private static double Cross(Node o, Node a, Node b)
        {
            return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
        }
    }
}
