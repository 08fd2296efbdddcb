// Stand-in for the RetroLookPro effect package: the old-film effect component (RLProOldFilm) and the mask channel
// enum its post-processing parameter carries (RetroLookPro.Enums.maskChannelMode).
using UnityEngine;

public partial class RLProOldFilm : MonoBehaviour
{
}

namespace RetroLookPro.Enums
{
    public enum maskChannelMode
    {
        AlphaChannel,
        RedChannel,
        GreenChannel,
        BlueChannel
    }
}
