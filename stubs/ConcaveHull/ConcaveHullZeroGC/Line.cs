// Stand-in for the ConcaveHull library's Line (ConcaveHullZeroGC): one hull edge between two nodes.
namespace ConcaveHullZeroGC
{
    public partial class Line
    {
        public Node[] nodes;

        public Line(Node n1, Node n2)
        {
            nodes = new[] { n1, n2 };
        }
    }
}
