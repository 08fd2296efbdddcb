// Stand-in for In-game Debug Console (IngameDebugConsole): the project only imports the namespace.
namespace IngameDebugConsole
{
}
