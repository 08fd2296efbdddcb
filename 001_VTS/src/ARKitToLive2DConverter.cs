/*
 * Component holding only a public GeneralTrackingConfig reference, with no behaviour.
 */
using UnityEngine;

public class ARKitToLive2DConverter : MonoBehaviour
{
    public GeneralTrackingConfig config;
}
