/*
 * Plays a one-shot effect that, over 0.53 s, scales its object from 2.2 to 7.8 and fades the
 * sprite alpha from 0.95 to 0, then destroys it; halfway through, the scale is 5.0 and the alpha
 * is 0.475.
 */
using UnityEngine;

public class TwitchViewerCollision : MonoBehaviour
{
    private const float DURATION = 0.53f;
    public SpriteRenderer SpriteRef;
    private float timer = 0f;

    // Update is called once per frame
    void Update()
    {
        timer = timer + Time.deltaTime;
        float perc = Mathf.Clamp01(timer / DURATION);

        transform.localScale = Vector3.one * Mathf.Lerp(2.2f, 7.8f, perc);
        if (SpriteRef != null)
        {
            Color newCol = SpriteRef.color;
            newCol.a = Mathf.Lerp(0.95f, 0f, perc);
            SpriteRef.color = newCol;
        }

        if (timer >= DURATION)
            Destroy(gameObject);
    }
}
