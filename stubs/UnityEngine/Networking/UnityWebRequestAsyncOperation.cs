// Stand-in for the engine's UnityWebRequestAsyncOperation (UnityEngine.Networking): finished by the request's worker when it ends.
namespace UnityEngine.Networking
{
    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }
    }
}
