/*
 * Reads every translation JSON file found by IOHelper and writes a CSV next to the language files
 * under the same base name, one key,"translation" line per entry. Start is empty and ConvertAll is
 * private.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class TranslationJSONConverter : MonoBehaviour
{
	private void Start()
	{
	}

	private void ConvertAll() 
	{
		List<string> allTranslationFiles = IOHelper.FindAllTranslationFiles(true);
		if (allTranslationFiles == null || allTranslationFiles.Count == 0)
			return;

		foreach (string file in allTranslationFiles) 
		{
			string text = IOHelper.ReadTextFile(file);
			TranslationJSON json = JsonConvert.DeserializeObject<TranslationJSON>(text);

			StringBuilder csvBuilder = new();
			foreach (KeyValuePair<string, string> entry in json.translations) 
			{
				string key = entry.Key;
				string translation = entry.Value;

				// Escape double quotes and newlines for CSV formatting
				translation = translation.Replace("\n", "\\n");      // replace real newlines with literal \n
				translation = translation.Replace("\"", "\"\"");     // escape quotes
				translation = $"\"{translation}\"";                 // wrap in quotes

				string line = $"{key},{translation}";
				csvBuilder.AppendLine(line);
			}

			// For example, a file named de.json produces de.csv in the language folder.
			IOHelper.WriteTextFile(Path.Combine(IOHelper.GetLanguageFolderPath(), Path.GetFileNameWithoutExtension(file) + ".csv"), csvBuilder.ToString());
		}
	}
}
