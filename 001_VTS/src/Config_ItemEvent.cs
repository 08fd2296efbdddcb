/*
 * Item event filter lists; when both are empty, every item matches.
 */
using System.Collections.Generic;

public class Config_ItemEvent : IAPIEventConfig
{
    public List<string> itemInstanceIDs = new List<string>();
    public List<string> itemFileNames = new List<string>();
}
