/*
 * Stores the running application version under LastVersion in PlayerPrefs at start, after reading
 * the previous value with a 1.0.0 default.
 */
using UnityEngine;

public class VersionPatcher : MonoBehaviour
{
    private void Start()
    {
        var currentVersion = PlayerPrefs.GetString("LastVersion", "1.0.0");

        PlayerPrefs.SetString("LastVersion", Application.version);
        PlayerPrefs.Save();
    }
}
