/*
 * Clears the model's JSONText field, then serializes the model with JsonUtility.
 */
using UnityEngine;

public static class Serialize
{
	public static string ToJson(this ModelDefinitionJSON self, bool beautify = false)
	{
		self.JSONText = string.Empty;
		return JsonUtility.ToJson(self, beautify);
	}
}
