// Stand-in for Lean Common (Lean.Common): the project only imports the namespace.
namespace Lean.Common
{
}
