// Stand-in for the RetroLookPro effect package: the old-film effect component (RLProOldFilm) and the mask channel
// enum its post-processing parameter carries (RetroLookPro.Enums.maskChannelMode).
using UnityEngine;

public partial class RLProOldFilm : MonoBehaviour
{
    public float Strength { get; private set; }
    public float FilmFPS { get; private set; }
    public float Contrast { get; private set; }
    public float Burn { get; private set; }
    public float SceneCut { get; private set; }

    public void SetOn(float strength)
    {
        Strength = strength;
    }

    public void SetValues(float filmFPS, float contrast, float burn, float sceneCut)
    {
        FilmFPS = filmFPS;
        Contrast = contrast;
        Burn = burn;
        SceneCut = sceneCut;
    }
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
