// Stand-in for kleberswf's Mini Profiler (kleberswf.tools.miniprofiler): the project only imports the namespace.
namespace kleberswf.tools.miniprofiler
{
}
