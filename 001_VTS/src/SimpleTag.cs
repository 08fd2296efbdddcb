/*
 * Attaches up to three free-form string tags to a GameObject.
 */
using UnityEngine;

public class SimpleTag : MonoBehaviour
{
    public string Tag1, Tag2, Tag3;
}
