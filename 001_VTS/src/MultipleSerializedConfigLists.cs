/*
 * Copies config lists into serializable form. Each NamedConfigList keeps a list's ID and maps each
 * item ID to the string that SerializeList gives for that item's Target.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MultipleSerializedConfigLists
{
    [System.Serializable]
    public class NamedConfigList
    {
        [SerializeField]
        public string ID = string.Empty;
        [SerializeField]
        public Dictionary<string, string> Configs = new();

        public NamedConfigList(ConfigItemList x)
        {
            this.ID = x.ID;

            x.SerializeList().ForEach(y =>
            {
                // The indexer is used here, so a repeated ID overwrites the earlier entry and does
                // not throw.
                this.Configs[y.ID] = y.Value;
            });
        }

        public NamedConfigList()
        {

        }
    }

    public List<NamedConfigList> ConfigLists;

    public MultipleSerializedConfigLists()
    {
        ConfigLists = new();
    }

    public void Add(ConfigItemList x)
    {
        ConfigLists.Add(new(x));
    }
}
