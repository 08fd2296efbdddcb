using UnityEngine;

////Slitscan Camera////
internal class SlitScanCam : MonoBehaviour
{
}
