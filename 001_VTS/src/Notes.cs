/*
 * Stores free text, edited in the Inspector as a multi-line text area.
 */
using UnityEngine;

public class Notes : MonoBehaviour
{
    [TextAreaAttribute]
    public string notes;
}
