// Stand-in for the ConcaveHull library's Node (ConcaveHull): a 2D point with an ID.
namespace ConcaveHull
{
    public partial class Node
    {
        public double x;
        public double y;
        public int id;

        public Node(double x, double y, int id)
        {
            this.x = x;
            this.y = y;
            this.id = id;
        }
    }
}
