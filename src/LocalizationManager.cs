using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Texts from the "localization" table in Resources: one "key=value" a line, "\n" for a line break.
/// </summary>
public class LocalizationManager
{
    private Dictionary<string, string> localizedText = new Dictionary<string, string>();

    public void Load()
    {
        TextAsset table = Resources.Load<TextAsset>("localization");
        foreach (string line in table.text.Split('\n'))
        {
            int separator = line.IndexOf('=');
            if (separator > 0)
            {
                localizedText[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim().Replace("\\n", "\n");
            }
        }
    }

    /// <summary>
    /// A missing key is logged and comes back as itself.
    /// </summary>
    public string GetLocalizedValue(string key)
    {
        string value;
        if (localizedText.TryGetValue(key, out value))
        {
            return value;
        }
        Debug.Log("Localized text not found: " + key);
        return key;
    }
}
