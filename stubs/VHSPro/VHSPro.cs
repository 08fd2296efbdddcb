// Stand-in for the VHS Pro effect package: the VHS effect component (postVHSPro) and its material fader
// (AlphaFadeMaterialVHSPro); no GPU here.
using UnityEngine;

public partial class postVHSPro : MonoBehaviour
{
}

public partial class AlphaFadeMaterialVHSPro : MonoBehaviour
{
}
