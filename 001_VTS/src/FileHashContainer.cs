/*
 * Editor-creatable asset holding a serialized list of file hash strings.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu()]
public class FileHashContainer : ScriptableObject
{
    public List<string> fileHashes = new List<string>();
}
