// Stand-in for the Kino image-effect package (Kino: AnalogGlitch, DigitalGlitch, Datamosh, Motion): camera effect
// components that keep what is set on them; no GPU here.
using UnityEngine;

namespace Kino
{
    public partial class AnalogGlitch : MonoBehaviour
    {
    }

    public partial class DigitalGlitch : MonoBehaviour
    {
    }

    public partial class Datamosh : MonoBehaviour
    {
    }

    public partial class Motion : MonoBehaviour
    {
    }
}
