/*
 * Keeps two static lookup tables: a fixed level table built into the code and an equipment table
 * that EquipData.Load fills from a CSV file. CatLevelData.Get and EquipData.Get return null for
 * keys outside their tables, so callers must check the result. Load empties the equipment table
 * and then rebuilds it, so Get finds nothing until Load has run. During Load, rows that share a
 * part id are merged into one EquipData. The first such row sets its name, type and stats, and
 * each row adds one sprite keyed by render type.
 */
using System;
using System.Collections.Generic;

namespace CatQuest.Data
{
    namespace Static
    {
        public class CatLevelData
        {
            /// <summary>
            /// Nothing here checks the arguments, so the table relies on each entry's level
            /// matching its list index.
            /// </summary>
            public CatLevelData(int level, int nextXp)
            {
                this.level   = level;
                this.nextXp = nextXp;
            }

            public int level { get; private set; }
            public int nextXp { get; private set; }

            /// <summary>
            /// With the eleven entries in s_Data this is 10, the highest level Get accepts.
            /// </summary>
            public static int MaxLevel
            {
                get { return s_Data.Count - 1; }
            }

            public static CatLevelData Get(int level)
            {
                // Index 0 holds a placeholder entry, so the valid range is 1..MaxLevel. For
                // example, Get(0) and Get(11) return null, while Get(3) returns the entry built as
                // (3, 20).
                if (1 > level || s_Data.Count <= level)
                {
                    return null;
                }

                return s_Data[level];
            }

            /// <summary>
            /// Each entry's position equals its level, so s_Data[n].level == n. Get depends on this
            /// to index by level directly.
            /// </summary>
            private static List<CatLevelData> s_Data = new List<CatLevelData>()
            {
                new CatLevelData(0,  0),
                new CatLevelData(1,  5),
                new CatLevelData(2,  10),
                new CatLevelData(3,  20),
                new CatLevelData(4,  40),
                new CatLevelData(5,  80),
                new CatLevelData(6,  80),
                new CatLevelData(7,  80),
                new CatLevelData(8,  80),
                new CatLevelData(9,  80),
                new CatLevelData(10, 80),
            };
        }

        [Serializable]
        public class EquipData
        {
            /// <summary>
            /// Invalid is 255, the value GetAsEnum produces for an empty CSV cell. Max equals the
            /// number of real parts (3).
            /// </summary>
            public enum PartType : byte
            {
                Head = 0,
                Body,
                Weapon,

                Max,
                Invalid = 255
            }

            /// <summary>
            /// Max (12) bounds the scan in GetFirstSpriteName. Sub-parts stored under Invalid (255)
            /// are never reached by that scan.
            /// </summary>
            public enum PartRenderType : byte
            {
                Head = 0,
                HeadBack,
                Body,
                BodyBack,
                BackLowerArm,
                BackUpperArm,
                FrontLowerArm,
                FrontUpperArm,
                FrontShoulder,
                BackShoulder,
                Weapon,
                WeaponHand,
                Max,
                Invalid = 255
            }

            public struct Stats
            {
                public int health;
                public int attack;
                public int magic;
                public int defense;
            }

            public struct SubPartData
            {
                public PartRenderType renderType;
                public string spriteName;
            }

            /// <summary>
            /// Holds at most one sprite per render type. A later AddSubPart with the same type
            /// replaces the earlier sprite.
            /// </summary>
            private Dictionary<PartRenderType, SubPartData> m_SubPartMap = new Dictionary<PartRenderType, SubPartData>();

            public EquipData(int partId, string partName, PartType partType, Stats stats)
            {
                this.partId = partId;
                this.partName = partName;
                this.partType = partType;
                this.stats = stats;
            }

            public int            partId   { get; private set; }
            public string         partName { get; private set; }
            public PartType       partType { get; private set; }
            public Stats          stats    { get; private set; }

            public string name
            {
                get
                {
                    // The part id is zero-padded to at least three digits, so id 7 gives
                    // "EQUIPMENT_007" and id 1234 gives "EQUIPMENT_1234".
                    return LocalizationManager.instance.GetString(string.Format("EQUIPMENT_{0:000}", partId));
                }
            }

            public override string ToString()
            {
                return string.Format("[EquipData: partId={0}, partName={1}, partType={2}, stats = {3}]",
                    partId, partName, partType, stats.ToString());
            }

            /// <summary>
            /// Walks the render types in enum order, Head first, and returns the sprite of the
            /// lowest type present. A part with no sub-parts in that range gives null.
            /// </summary>
            public string GetFirstSpriteName()
            {
                SubPartData data;
                for (int i = 0, count = (int)PartRenderType.Max; count > i; i++)
                {
                    if (m_SubPartMap.TryGetValue((PartRenderType)i, out data))
                    {
                        return data.spriteName;
                    }
                }
                return null;
            }

            /// <summary>
            /// A missing type gives an empty string, not the null that GetFirstSpriteName returns,
            /// so the two methods need different checks.
            /// </summary>
            public string GetSpriteName(PartRenderType type)
            {
                SubPartData data;
                if (!m_SubPartMap.TryGetValue(type, out data))
                {
                    return string.Empty;
                }
                return data.spriteName;
            }

            /// <summary>
            /// Called only while Load builds the table.
            /// </summary>
            private void AddSubPart(PartRenderType type, string spriteName)
            {
                SubPartData data;
                data.renderType = type;
                data.spriteName = spriteName;

                m_SubPartMap[type] = data;
            }

            /// <summary>
            /// Returns null both for unknown ids and when Load has not run yet.
            /// </summary>
            public static EquipData Get(int partId)
            {
                EquipData data = null;
                if(!s_Data.TryGetValue(partId, out data))
                {
                    return null;
                }
                return data;
            }

            /// <summary>
            /// An empty or null value becomes 255, which is Invalid in both enums. Other text is
            /// parsed ignoring case, so "weapon" gives Weapon and "2" also gives Weapon. An unknown
            /// name throws, and Load's catch then skips the row.
            /// </summary>
            static T GetAsEnum<T>(string value) where T : IConvertible
            {   
                if (string.IsNullOrEmpty(value))
                {
                    return (T)Enum.ToObject(typeof(T), 255);
                }
                return (T)Enum.Parse(typeof(T), value, true);
            }

            public static void Load(string filename)
            {
                // The clear happens before the file is read, so if CSVReader.Read throws, the
                // table is left empty.
                s_Data.Clear();

                var csv = CSVReader.Read(filename);

                for (int i = 0, count = csv.Count; count > i; i++)
                {
                    // Each row gets its own try block, so one bad row is logged and skipped while
                    // the rest still load.
                    try
                    {
                        var data = csv[i];

                        // The cast throws unless the cell holds a boxed int, and the catch then
                        // drops the row.
                        int partId = (int)data["part_id"];

                        string type = (string)data["part_type"];
                        string sub = (string)data["sprite_type"];

                        // This is parsed before the duplicate check, so continuation rows also
                        // need a valid or empty sprite_type.
                        PartRenderType subType = GetAsEnum<PartRenderType>(sub);
                        
                        string spriteName = (string)data["sprite_name"];

                        EquipData existing = null;
                        // A repeated part id contributes only its sprite columns; its name, type
                        // and stat cells are ignored.
                        if (s_Data.TryGetValue(partId, out existing))
                        {
                            existing.AddSubPart(subType, spriteName);
                            continue;
                        }

                        string partName = (string)data["part_name"];

                        PartType partType = GetAsEnum<PartType>(type);

                        // The CSV column names differ from the Stats fields: damage maps to attack
                        // and armor maps to defense.
                        int hp = (int)data["health"];
                        int atk = (int)data["damage"];
                        int mag = (int)data["magic"];
                        int def = (int)data["armor"];

                        Stats stats = new Stats()
                        {
                            health  = hp,
                            attack  = atk,
                            magic   = mag,
                            defense = def
                        };
                        
                        existing = new EquipData(partId, partName, partType, stats);
                        existing.AddSubPart(subType, spriteName);

                        // The entry is stored only after every read has succeeded, so a row that
                        // fails partway adds nothing.
                        s_Data[partId] = existing;
                    }
                    catch (Exception e)
                    {
                        // The row's exception is logged as a warning and the loop continues with
                        // the next row.
                        UnityEngine.Debug.LogWarning(e);
                    }
                }
            }

            /// <summary>
            /// This is shared by every caller and replaced as a whole on each Load.
            /// </summary>
            private static Dictionary<int, EquipData> s_Data = new Dictionary<int, EquipData>();
        }
    }
}
