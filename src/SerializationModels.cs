/*
 * Serializable save models. PlayerSaveObject holds a version, flag-style unlocks and a last-save
 * string. The rest form a chain in which SaveObjectV1 extends BaseSaveObject, V2 and V3 each add
 * fields, and SaveObject adds the Mew game state and stamps the current save version when
 * constructed. BaseSaveObject carries version, timestamp, salt and hash, and its ToString lists
 * every public instance field.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;


[Serializable]
public class PlayerSaveObject
{
    public const int Version = 1;

    /// <summary>
    /// Flag values are powers of two so several unlocks can be combined in one field.
    /// </summary>
    [Flags]
    public enum Unlocks
    {
        None = 0,

        MewGame = 1,
    }

    public int version;
    public Unlocks unlocks;
    public string lastSave;

    public void Patch()
    {
        switch (version)
        {

        }
    }
}


#region old save models
[Serializable]
public class QuestSaveObject
{
    public string id;
}

[Serializable]
public class EquipmentSaveObject
{
    public int id;
    public int level;
}

[Serializable]
public class ChestSaveObject
{
    public string id;
    public string timestamp;
}

[Serializable]
public class SkillSaveObject
{
    public string id;
    public int level;
}

[Serializable]
public class MetaSaveObject
{
    public string id;
    public string timestamp;
}

[Serializable]
public class MewSaveObject
{
    public bool isMewGame;
    /// <summary>
    /// Modifiers are stored here as a plain int.
    /// </summary>
    public int modifiers;

    public float timePlayed;
    public int livesLeft;
}


[Serializable]
public class BaseSaveObject
{
    public int version;
    public string timestamp;
    public string salt;
    public string hash;

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("\n");
        // GetType() gives the runtime type, so inherited and subclass fields are all listed, one
        // "name: value" per line after a leading newline.
        var fields = GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        foreach (var f in fields)
        {
            sb.AppendFormat("{0}: {1}", f.Name, f.GetValue(this));
            sb.Append("\n");
        }
        return sb.ToString();
    }
}

[Serializable]
public class SaveObject : SaveObjectV3
{
    public MewSaveObject mew;

    public SaveObject()
    {
        // The version comes from SaveUtil, not from PlayerSaveObject.Version.
        this.version = SaveUtil.SaveObjectVersion;
    }
}

[Serializable]
public class SaveObjectV1 : BaseSaveObject
{
    public Vector3 checkpoint;
    public int level;
    public int xp;
    public string mainQuestId;
    public int mainQuestIndex;
    public string sideQuestId;
    public int sideQuestIndex;
    public int health;
    public int mana;
    public int defence;
    public int gold;
    public EquipmentSaveObject[] equipmentObtained;
    public int[] equipmentEquipped;
    public SkillSaveObject[] skillsObtained;
    public string[] skillsEquipped;
    public ChestSaveObject[] chestsCollected;
    public QuestSaveObject[] questsCompleted;
    public int unlocks;
}

public class SaveObjectV2 : SaveObjectV1
{
    public MetaSaveObject[] monumentsVisited;
    public MetaSaveObject[] cavesCompleted;
}

public class SaveObjectV3 : SaveObjectV2
{
    public int mainQuestSubIndex;
    public int sideQuestSubIndex;
}
#endregion
