/*
 * Persists game state as pretty-printed JSON under the platform's persistent data folder and reads
 * it back. Save stamps the version and time, hashes the JSON with a fresh random salt while salt
 * and hash are null, then writes the JSON with both filled in. Load parses the file and checks
 * that hash through Validate, using the class that matches the stored version. It then upgrades
 * older versions in memory with Patch and reports the outcome both through optional callbacks and
 * through its return value. Player data takes a separate path with no hash. Every write goes
 * through Write, which keeps a .bak of the previous content.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class SaveUtil
{
	/// <summary>
	/// Passed to the onFailure callbacks of Load and LoadPlayer; type tells which failure branch
	/// was taken.
	/// </summary>
	public class LoadError
	{
		public enum ErrorType
		{
			InvalidFileError,
			NoFileFoundError,
			ValidationError
		}

		public SaveUtil.LoadError.ErrorType type { get; private set; }

		public string message { get; private set; }

		public LoadError(SaveUtil.LoadError.ErrorType type, string message)
		{
			this.type = type;
			this.message = message;
		}
	}

	/// <summary>
	/// Stamped into every main save; Patch raises older saves up to this value, and Validate reads
	/// any version other than 1, 2 or 3 with the current SaveObject class.
	/// </summary>
	public const int SaveObjectVersion = 4;

	public static void Save(string filename, SaveObject so)
	{
		so.version = SaveObjectVersion;
		so.timestamp = SaveUtil.GetTimestamp(DateTime.Now);
		// Salt and hash must be null while hashing so the digest covers everything else; Validate
		// nulls them the same way before recomputing, so both sides serialize matching text.
		so.salt = null;
		so.hash = null;
		string salt = SaveUtil.GetSalt();
		string hash = SaveUtil.GetHash(JsonUtility.ToJson(so, true), salt);
		so.salt = salt;
		so.hash = hash;
		string path = Path.Combine(SaveUtil.GetPersistentDataPath(), filename);
		// This second serialization includes salt and hash, so the stored file differs from the
		// hashed text only in those two fields.
		SaveUtil.Write(path, JsonUtility.ToJson(so, true));
	}

	public static SaveObject Load(string filename, Action<SaveObject> onSuccess = null, Action<SaveUtil.LoadError> onFailure = null)
	{
		string path = Path.Combine(SaveUtil.GetPersistentDataPath(), filename);
		// Read yields null when the file is missing; a null parse result is reported below as
		// NoFileFoundError rather than as an invalid file.
		string text = SaveUtil.Read(path);
		SaveObject saveObject;
		try
		{
			saveObject = JsonUtility.FromJson<SaveObject>(text);
		}
		catch (Exception ex)
		{
			saveObject = null;
			if (onFailure != null)
			{
				onFailure(new SaveUtil.LoadError(SaveUtil.LoadError.ErrorType.InvalidFileError, "Invalid file."));
			}
			Debug.LogErrorFormat("SaveUtil - Load exception {0}", new object[]
			{
				ex
			});
			return null;
		}
		if (saveObject != null)
		{
			// The stored version is used before Patch changes it, so the hash is checked against
			// the layout that Save hashed.
			if (!SaveUtil.Validate(saveObject.version, text))
			{
				if (onFailure != null)
				{
					onFailure(new SaveUtil.LoadError(SaveUtil.LoadError.ErrorType.ValidationError, "Save file validation failed. It may have been tampered with."));
				}
				Debug.LogWarning("SaveUtil - Validation error");
				return null;
			}
			// Patch runs only after the hash check and edits the object in memory; the file keeps
			// its old version until the next Save.
			SaveUtil.Patch(saveObject);
			if (onSuccess != null)
			{
				onSuccess(saveObject);
			}
			return saveObject;
		}
		else
		{
			if (onFailure != null)
			{
				onFailure(new SaveUtil.LoadError(SaveUtil.LoadError.ErrorType.NoFileFoundError, "No saved file found."));
			}
			Debug.LogWarning("SaveUtil - File does not exist");
			return null;
		}
	}

	public static bool HasSaveFile(string filename)
	{
		string path = Path.Combine(SaveUtil.GetPersistentDataPath(), filename);
		bool hasSaveFile = false;
		// Load combines the path again; Path.Combine returns its second argument when that
		// argument is already rooted, so the same file is read. Failures leave the flag false
		// because onFailure is null.
		SaveUtil.Load(path, delegate (SaveObject so)
		{
			hasSaveFile = true;
			// A save whose run has the NineLives modifier and no lives left counts as having no
			// file, even though it exists and validates.
			bool isNineLivesMewGame = so.mew.isMewGame && MewGameManager.Instance.IsModifierEnabled((MewGameModifiers)so.mew.modifiers, MewGameModifiers.NineLives);
			if (isNineLivesMewGame && so.mew.livesLeft <= 0)
			{
				hasSaveFile = false;
			}
		}, null);
		return hasSaveFile;
	}

	public static void Backup(string filename)
	{
		string path = Path.Combine(SaveUtil.GetPersistentDataPath(), filename);
		if (File.Exists(path))
		{
			// The name is the local time to the minute, then a dash, then the filename, ending in
			// .bak; overwrite is true, so two backups in the same minute replace each other.
			string destFileName = Path.Combine(SaveUtil.GetPersistentDataPath(), string.Format("{0}-{1}.bak", DateTime.Now.ToString("ddMMyy-HHmm"), filename));
			File.Copy(path, destFileName, true);
		}
	}

	public static void Delete(string filename)
	{
		string path = Path.Combine(SaveUtil.GetPersistentDataPath(), filename);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	public static void Write(string path, string data)
	{
		try
		{
			// For an existing file the text goes to a .tmp file first, and File.Replace swaps it
			// in, keeping the previous content as path plus .bak.
			if (File.Exists(path))
			{
				string tempPath = string.Format("{0}.tmp", path);
				string destinationBackupFileName = string.Format("{0}.bak", path);
				File.WriteAllText(tempPath, data, Encoding.UTF8);
				File.Replace(tempPath, path, destinationBackupFileName);
			}
			else
			{
				File.WriteAllText(path, data, Encoding.UTF8);
			}
		}
		catch (Exception ex)
		{
			// Errors are logged and swallowed, so callers such as Save and SavePlayer get no
			// signal that the write failed.
			Debug.LogErrorFormat("SaveUtil - Write exception {0}", new object[]
			{
				ex
			});
		}
	}

	public static string Read(string path)
	{
		if (File.Exists(path))
		{
			return File.ReadAllText(path, Encoding.UTF8);
		}
		return null;
	}

	public static void Patch(SaveObject so)
	{
		// The checks are sequential rather than else-if, so a version 1 save steps through every
		// upgrade: 1 to 2, 2 to 3, then 3 to 4. A new version needs another block appended in
		// order and SaveObjectVersion raised to match.
		if (so.version == 1)
		{
			so.version = 2;
			so.monumentsVisited = new MetaSaveObject[0];
			so.cavesCompleted = new MetaSaveObject[0];
		}
		if (so.version == 2)
		{
			so.version = 3;
			so.mainQuestSubIndex = -1;
			so.sideQuestSubIndex = -1;
		}
		if (so.version == 3)
		{
			so.version = 4;
			so.mew = new MewSaveObject
			{
				isMewGame = false,
				modifiers = 0,
				livesLeft = 0,
				timePlayed = 0f
			};
		}
		if (so.version == 4)
		{
		}
	}

	public static bool Validate(int version, string data)
	{
		BaseSaveObject baseSaveObject;
		try
		{
			// Each old version is parsed into its own class, so re-serializing emits the fields
			// that existed when that file was hashed; the current class would produce different
			// text and a different digest.
			switch (version)
			{
			case 1:
				baseSaveObject = JsonUtility.FromJson<SaveObjectV1>(data);
				break;
			case 2:
				baseSaveObject = JsonUtility.FromJson<SaveObjectV2>(data);
				break;
			case 3:
				baseSaveObject = JsonUtility.FromJson<SaveObjectV3>(data);
				break;
			default:
				baseSaveObject = JsonUtility.FromJson<SaveObject>(data);
				break;
			}
		}
		catch (Exception ex)
		{
			Debug.LogErrorFormat("SaveUtil - Read exception {0}", new object[]
			{
				ex
			});
			return false;
		}
		string salt = baseSaveObject.salt;
		string hash = baseSaveObject.hash;
		baseSaveObject.salt = null;
		baseSaveObject.hash = null;
		// Both sides are lowercase hex digests; a result of 0 means the stored hash matches the
		// recomputed one.
		return string.Compare(hash, SaveUtil.GetHash(JsonUtility.ToJson(baseSaveObject, true), salt)) == 0;
	}

	private static string GetHash(string data, string salt)
	{
		// The buffer holds the UTF-8 bytes of data followed directly by those of salt; the SHA-256
		// digest becomes 64 lowercase hex characters.
		byte[] bytes = new byte[Encoding.UTF8.GetByteCount(data) + Encoding.UTF8.GetByteCount(salt)];
		int count = 0;
		count = Encoding.UTF8.GetBytes(data, 0, data.Length, bytes, 0);
		count = Encoding.UTF8.GetBytes(salt, 0, salt.Length, bytes, count);
		byte[] hash = new SHA256Managed().ComputeHash(bytes);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < hash.Length; i++)
		{
			stringBuilder.Append(hash[i].ToString("x2"));
		}
		return stringBuilder.ToString();
	}

	private static string GetSalt()
	{
		RNGCryptoServiceProvider rngcryptoServiceProvider = new RNGCryptoServiceProvider();
		// 32 random bytes become a 64-character lowercase hex salt.
		byte[] bytes = new byte[32];
		rngcryptoServiceProvider.GetBytes(bytes);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < bytes.Length; i++)
		{
			stringBuilder.Append(bytes[i].ToString("x2"));
		}
		return stringBuilder.ToString();
	}

	public static string GetTimestamp(DateTime dateTime)
	{
		// The round-trip "O" format keeps full tick precision and kind information, and
		// GetDateTime parses exactly that format back.
		return dateTime.ToString("O", CultureInfo.InvariantCulture);
	}

	public static DateTime GetDateTime(string timestamp)
	{
		return DateTime.ParseExact(timestamp, "O", CultureInfo.InvariantCulture);
	}

	public static string GetPersistentDataPath()
	{
		return Application.persistentDataPath;
	}

	public static void Destroy()
	{
	}

	/// <summary>
	/// Player data gets only a version stamp: no timestamp, salt or hash, and LoadPlayer does no
	/// validation.
	/// </summary>
	public static void SavePlayer(string filename, PlayerSaveObject so)
	{
		so.version = PlayerSaveObject.Version;
		string path = Path.Combine(SaveUtil.GetPersistentDataPath(), filename);
		string data = JsonUtility.ToJson(so, true);
		SaveUtil.Write(path, data);
	}

	public static PlayerSaveObject LoadPlayer(string filename, Action<PlayerSaveObject> onSuccess = null, Action<SaveUtil.LoadError> onFailure = null)
	{
		string path = Path.Combine(SaveUtil.GetPersistentDataPath(), filename);
		string text = SaveUtil.Read(path);
		PlayerSaveObject playerSaveObject;
		try
		{
			playerSaveObject = JsonUtility.FromJson<PlayerSaveObject>(text);
		}
		catch (Exception ex)
		{
			playerSaveObject = null;
			if (onFailure != null)
			{
				onFailure(new SaveUtil.LoadError(SaveUtil.LoadError.ErrorType.InvalidFileError, "Invalid file."));
			}
			Debug.LogErrorFormat("SaveUtil - Load exception {0}", new object[]
			{
				ex
			});
			return null;
		}
		if (playerSaveObject != null)
		{
			// Upgrades are delegated to PlayerSaveObject's own Patch rather than SaveUtil.Patch.
			playerSaveObject.Patch();
			if (onSuccess != null)
			{
				onSuccess(playerSaveObject);
			}
			return playerSaveObject;
		}
		if (onFailure != null)
		{
			onFailure(new SaveUtil.LoadError(SaveUtil.LoadError.ErrorType.NoFileFoundError, "No saved file found."));
		}
		Debug.LogWarning("SaveUtil - File does not exist");
		return null;
	}
}
