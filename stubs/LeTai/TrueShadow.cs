// Stand-in for LeTai True Shadow (LeTai.TrueShadow): the project only imports the namespace.
namespace LeTai.TrueShadow
{
}
