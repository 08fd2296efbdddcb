// Stand-in for Michsky's Heat UI (Michsky.UI.Heat): the project only imports the namespace.
namespace Michsky.UI.Heat
{
}
