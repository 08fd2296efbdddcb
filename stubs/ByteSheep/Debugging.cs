// Stand-in for ByteSheep's debugging tools (ByteSheep.Debugging): the project only imports the namespace.
namespace ByteSheep.Debugging
{
}
