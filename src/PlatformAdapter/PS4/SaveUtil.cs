/*
 * Keeps save games and player saves as JSON strings in PlayerPrefs, each under a key built from a
 * fixed mount name and the file name. Save stamps the save format version and a round-trip
 * timestamp before it writes. Load and LoadPlayer parse and patch the data, then report the
 * outcome both through the return value and through optional callbacks. HasSaveFile builds on
 * Load, so checking for a save parses it in full.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace PlatformAdapter.PS4 {
    public class SaveUtil {
        private static readonly string MountName = "ps4mount";
        /// <summary>
        /// Example: the file "slot1" becomes the key "ps4mount:/slot1".
        /// </summary>
        public static readonly string FilePathFormat = "{0}:/{1}";

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Only sets the flag; Save and Load call it on first use.
        /// </summary>
        public static void Initialize() {
            IsInitialized = true;
        }

        private static string GetPath(string fileName) {
            return string.Format(FilePathFormat, MountName, fileName);
        }

        public static void Save(string filename, SaveObject so) {
            if (!IsInitialized) Initialize();

            Debug.Log("PS4SaveUtil Save");

            so.version = global::SaveUtil.SaveObjectVersion;
            // Local time in the "O" format, which GetDateTime can read back.
            so.timestamp = GetTimestamp(DateTime.Now);

            var path = GetPath(filename);
            var data = JsonUtility.ToJson(so);
            Write(path, data);
        }

        public static SaveObject Load(string fileName, Action<SaveObject> onSuccess = null, Action<global::SaveUtil.LoadError> onFailure = null) {
            if (!IsInitialized) Initialize();

            var path = GetPath(fileName);
            var data = Read(path);
            SaveObject so;

            // A parse exception is reported as an invalid file and logged, and the method returns
            // null without calling onSuccess.
            try {
                so = JsonUtility.FromJson<SaveObject>(data);
            } catch (Exception e) {
                so = null;
                if (onFailure != null) onFailure(new global::SaveUtil.LoadError(global::SaveUtil.LoadError.ErrorType.InvalidFileError, "Invalid file."));
                Debug.LogWarningFormat("PS4SaveUtil - Load exception {0}", e);
                return null;
            }

            if (so != null) {
                // Patching runs before onSuccess, so callers only ever see patched data.
                Patch(so);
                if (onSuccess != null) {
                    onSuccess(so);
                }
                return so;
            }
            // A null parse result is reported as no file found.
            if (onFailure != null) onFailure(new global::SaveUtil.LoadError(global::SaveUtil.LoadError.ErrorType.NoFileFoundError, "No saved file found."));
            return null;
        }

        public static void SavePlayer(string filename, PlayerSaveObject so) {
            // Player saves carry their own version and are written pretty-printed, unlike game
            // saves.
            so.version = PlayerSaveObject.Version;

            var path = GetPath(filename);
            var data = JsonUtility.ToJson(so, true);
            Write(path, data);
        }

        /// <summary>
        /// Works like Load, but patches through the object's own Patch and logs when nothing is
        /// found.
        /// </summary>
        public static PlayerSaveObject LoadPlayer(string filename, Action<PlayerSaveObject> onSuccess = null, Action<global::SaveUtil.LoadError> onFailure = null) {
            var path = GetPath(filename);
            var data = Read(path);
            PlayerSaveObject so;

            try {
                so = JsonUtility.FromJson<PlayerSaveObject>(data);
            } catch (Exception e) {
                so = null;
                if (onFailure != null) onFailure(new global::SaveUtil.LoadError(global::SaveUtil.LoadError.ErrorType.InvalidFileError, "Invalid file."));
                Debug.LogErrorFormat("SaveUtil - Load exception {0}", e);
                return null;
            }

            if (so != null) {
                so.Patch();
                if (onSuccess != null) {
                    onSuccess(so);
                }
                return so;
            } else {
                if (onFailure != null) onFailure(new global::SaveUtil.LoadError(global::SaveUtil.LoadError.ErrorType.NoFileFoundError, "No saved file found."));
                Debug.LogWarning("SaveUtil - File does not exist");
                return null;
            }
        }

        public static bool HasSaveFile(string filename) {
            bool hasSaveFile = false;
            // The callback runs inside Load before Load returns, so hasSaveFile is already set by
            // the return below.
            Load(
                filename,
                (so) => {
                    hasSaveFile = true;                    
                    // A mew game with the NineLives modifier and no lives left counts as having no
                    // save.
                    if (so.mew.isMewGame && MewGameManager.Instance.IsModifierEnabled((MewGameModifiers)so.mew.modifiers, MewGameModifiers.NineLives) && so.mew.livesLeft <= 0) {
                        hasSaveFile = false;
                    }
                }
            );
            return hasSaveFile;
        }

        public static void Delete(string filename) {
            // Deletes and flushes only when the key exists.
            if (PlayerPrefs.HasKey(GetPath(filename))) {
                PlayerPrefs.DeleteKey(GetPath(filename));
                PlayerPrefs.Save();
            }
        }

        private static void Write(string path, string data) {
            PlayerPrefs.SetString(path, data);
            // Flushes to storage on every write.
            PlayerPrefs.Save();
        }

        private static string Read(string path) {
            return PlayerPrefs.GetString(path);
        }

        private static void Patch(SaveObject so) {
            global::SaveUtil.Patch(so);
        }

        public static string GetTimestamp(DateTime dateTime) {
            return dateTime.ToString("O", CultureInfo.InvariantCulture);
        }

        public static DateTime GetDateTime(string timestamp) {
            // ParseExact accepts only the "O" format written by GetTimestamp and throws on
            // anything else.
            return DateTime.ParseExact(timestamp, "O", CultureInfo.InvariantCulture);
        }

        public static void Destroy() {

        }
    }
}
