using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Spine {
/// <summary>
/// The texts of the device's language, English when there are none for it.
/// </summary>
public class Translations {
    public static Translations instance;
    public Dictionary<string, string> translations;

    public Translations() {
        TextAsset asset = Resources.Load<TextAsset>("translations/" + Application.systemLanguage);
        if (asset == null) asset = Resources.Load<TextAsset>("translations/English");
        translations = JsonSerializer.Deserialize<Dictionary<string, string>>(asset.text);
    }

    public static string TryTranslation(string key) {
        string value;
        if (key != null && instance.translations.TryGetValue(key, out value)) return value;
        return key;
    }
}
}
