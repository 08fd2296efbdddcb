/*
 * A singleton that toggles an image and hides it at Awake; ShowRat sets both the object's active
 * state and the RawImage's enabled flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatPic : SingletonMonoBehaviour<RatPic>
{
    public GameObject RatImageObject;

    public RawImage RatImage;

    private void Awake()
    {
        InitializeSingleton(this);
        ShowRat(false);
    }

    public void ShowRat(bool show)
    {
        RatImageObject.SetActive(show);
        RatImage.enabled = show;
    }
}
