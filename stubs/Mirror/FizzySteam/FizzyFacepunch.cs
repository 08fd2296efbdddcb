// Stand-in for the FizzySteam (Facepunch) transport component of Mirror; the link itself is in-process here.
using UnityEngine;

namespace Mirror.FizzySteam
{
    public partial class FizzyFacepunch : MonoBehaviour
    {
        public bool Awakened { get; private set; }

        public void AwakeFacepunch()
        {
            Awakened = true;
        }
    }
}
