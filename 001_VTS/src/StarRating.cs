/*
 * Turns a rating into the fill amount of one star image. It rounds the rating to tenths and looks
 * up a fixed fill value for each of the eleven steps.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StarRating : MonoBehaviour
{
    public Image StarImage;

    private float rating = 0.0f;

    public void SetRating(float newRating)
    {
        rating = MathExtensions.Clamp01(newRating);

        // Convert.ToInt32 rounds halves to even, so a rating of 0.25 gives 2.5 and step 2, while
        // 0.75 gives 7.5 and step 8.
        int starPics = Convert.ToInt32(rating * 10);
        starPics = starPics > 10 ? 10 : (starPics < 0 ? 0 : starPics);

        float starFill;
        switch (starPics)
        {
            case 0: starFill = 0.00f; break;
            case 1: starFill = 0.087f; break;
            case 2: starFill = 0.193f; break;
            case 3: starFill = 0.292f; break;
            case 4: starFill = 0.391f; break;
            case 5: starFill = 0.500f; break;
            case 6: starFill = 0.613f; break;
            case 7: starFill = 0.706f; break;
            case 8: starFill = 0.813f; break;
            case 9: starFill = 0.912f; break;
            case 10: starFill = 1.00f; break;
            default: starFill = 0.0f; break;
        }

        StarImage.fillAmount = starFill;
    }
}
