/*
 * Defines plain serializable structs for saved game state. PlayerData nests CatData, which holds a
 * CharacterData and an array of EquipmentData entries. As structs, these are copied on assignment.
 * PlayerData saves and loads itself through SaveDataUtil, and uses its type name as the file name
 * when none is given.
 */
using System;

namespace Persistent
{
    [Serializable]
    public struct CatData
    {
       public CharacterData stats;
       public EquipmentData[] parts;

        public override string ToString()
        {
            return string.Format("[CatData: xp={0}, level={1}]", stats.xp, stats.level);
        }
    }

    [Serializable]
    public struct PlayerData : DataInterface
    {
        public int gold;
        public int gem;
        public CatData cat;

        public override string ToString()
        {
            // cat.parts must be non-null here. A default PlayerData has a null array, and reading
            // Length on it would throw.
            string output = string.Format("[PlayerData: gold={0}, gem={1}, xp={2}, level={3}", gold, gem,cat.stats.xp, cat.stats.level);

            output += ", parts={";
            for (int i = 0, count = cat.parts.Length; count > i; i++)
            {
                EquipmentData part = cat.parts[i];
                output += "id:" + part.id + "|type:" + part.type;
                // A comma goes only between entries, so two parts read "id:1|type:0,id:2|type:1"
                // and an empty array gives "{}".
                if (i < count - 1)
                {
                    output += ",";
                }
            }
            output += "}]";
            return output;
        }
        
        public void SaveData(string fileName = "")
        {
            if (string.IsNullOrEmpty(fileName))
            {
                // GetType().Name resolves to "PlayerData", so save and load meet on the same
                // default file name.
                fileName = GetType().Name;
            }
            SaveDataUtil.SaveToFile<PlayerData>(this,  fileName, false);
        }
        
        /// <summary>
        /// The method's type parameter is also named PlayerData and hides the struct inside the
        /// method, so the caller's type argument decides what is loaded. The result is returned and
        /// this value is left unchanged.
        /// </summary>
        public PlayerData LoadData<PlayerData>(string fileName = "")
        {
            if(string.IsNullOrEmpty(fileName))
            {
                fileName = GetType().Name;
            }
            return SaveDataUtil.LoadFileAsObject<PlayerData>(fileName);
        }
    }

    [Serializable]
    public struct CharacterData
    {
        public int level;
        public int xp;
        public int hp;
        public int maxhp;
        public int pdef;
        public int pdmg;
        public int mdef;
        public int mdmg;
    }

    [Serializable]
    public struct ChestSpawnData
    {
        public string id;
        public long timestamp;
        public string timestring;
    }

    [Serializable]
    public struct EnemyData
    {
        public CharacterData stats;
    }

    [Serializable]
    public struct EquipmentData
    {
        public int type;
        public int id;
    }

    [Serializable]
    public struct SkillData
    {
        private int type;
    }
}
