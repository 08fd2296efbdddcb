// Stand-in for Klak.Spout's SpoutResources (outside package): the sender's shader asset holder.
using UnityEngine;

namespace Klak.Spout
{
    public partial class SpoutResources : ScriptableObject
    {
    }
}
