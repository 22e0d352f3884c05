/*
 * A static cache maps each sheet path to a name-to-sprite table. Get loads a sheet on first use
 * and adds any name the sheet lacks, so every non-null name yields a sprite.
 */
using System.Collections.Generic;
using UnityEngine;

// Sprites by sheet and name. A sheet is a text list of sprite names at its Resources path; the sprites are blank.
public static class SpriteLoader
{
    private static Dictionary<string, Dictionary<string, Sprite>> s_Sheets = new Dictionary<string, Dictionary<string, Sprite>>();

    public static void LoadSpriteSheet(string resourcePath)
    {
        Dictionary<string, Sprite> sheet;
        // The entry exists before loading, so a missing text asset leaves an empty sheet and Get
        // never tries that path again.
        if (!s_Sheets.TryGetValue(resourcePath, out sheet)) {
            sheet = new Dictionary<string, Sprite>();
            s_Sheets.Add(resourcePath, sheet);
        }

        var names = Resources.Load<TextAsset>(resourcePath);
        if (names == null) {
            return;
        }
        foreach (var line in names.text.Split('\n')) {
            // Trimming drops the '\r' of Windows line endings, and blank lines are skipped; a
            // repeated name keeps its first sprite.
            var name = line.Trim();
            if (name.Length > 0 && !sheet.ContainsKey(name)) {
                sheet.Add(name, new Sprite { name = name });
            }
        }
    }

    public static Sprite Get(string sheetPath, string contentName)
    {
        if (contentName == null) {
            return null;
        }
        if (!s_Sheets.ContainsKey(sheetPath)) {
            LoadSpriteSheet(sheetPath);
        }

        var sheet = s_Sheets[sheetPath];
        Sprite sprite;
        // Unlisted names get a blank sprite too, cached so later calls return the same object.
        if (!sheet.TryGetValue(contentName, out sprite)) {
            sprite = new Sprite { name = contentName };
            sheet.Add(contentName, sprite);
        }
        return sprite;
    }
}
