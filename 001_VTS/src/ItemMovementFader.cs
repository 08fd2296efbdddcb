/*
 * A component holding a scene item, its transform and smoothing state that disables itself on its
 * first LateUpdate, so Unity stops calling its frame updates.
 */
using UnityEngine;

public class ItemMovementFader : MonoBehaviour
{
    private const float SMOOTH_MULT = 0.5f;

    public SceneItem Item = null;

    public Transform ActualItemTransform = null;

    private Vector3 smoothedPosition = new Vector3(0, 0, 0);
    private Quaternion smoothedRotation;

    private Vector3 positionVelocity = new Vector3(0, 0, 0);
    private Vector3 rotationVelocity = new Vector3(0, 0, 0);

    private void LateUpdate()
    {
        enabled = false;
    }
}
