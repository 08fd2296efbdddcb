/*
 * Component holding a material and a save name, with CloneMaterial exposed as an inspector button.
 */
using EditorCools;
using UnityEngine;

public class MaterialCloner : MonoBehaviour
{
    public Material MaterialToClone;
    public string MaterialSaveName;

    [Button]
    public void CloneMaterial()
    {
    }
}
