/*
 * Bridges game progress to Steam achievements and stats through Unity's Social API. Awake makes
 * this the static instance, has SteamworksPlatform build its achievement list from three
 * index-aligned arrays and become Social.Active, then authenticates. Start subscribes to the
 * player's level, cave, quest, skill and equipment collections and to quest events. Each change is
 * clamped to a target from achMax and forwarded by achievement id as a percentage and a raw count,
 * while unlocks go out by id directly. Every report or unlock is dropped unless the local user is
 * authenticated, which here means Steam is initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UniRx;

/// <summary>
/// Wrapper class for the Steamworks social platform.
/// Unused callbacks are ommited.
/// </summary>
public class GBSocialManager : MonoBehaviour
{
	public static GBSocialManager instance = null;

    private ILocalUser cachedLocalUser;
	private IAchievement[] cachedAchievements;
	/// <summary>
	/// Indexed by casting an AchievementId, so this order must match that enum. A null slot has no
	/// Steam achievement: Activate stores null there, and the report and unlock methods skip it.
	/// </summary>
	private string[] achIds = new string[]
    {
        "com.thegardaro.catquest.level_03", // lvl 99
        "com.thegardaro.catquest.dungeon_03", // cave 52
        "com.thegardaro.catquest.mainquest_02", // mainquest 12
        "com.thegardaro.catquest.sidequest_03", // sidequest 62
        "com.thegardaro.catquest.skill_01", // skill 7
        "com.thegardaro.catquest.equipment_01", // equipment 66
        null, // monument 15
        "com.thegardaro.catquest.mew_00", // mew the old master
        "com.thegardaro.catquest.mew_01", // mew black cat
        "com.thegardaro.catquest.mew_02", // mew furry armored
        "com.thegardaro.catquest.mew_03", // mew level 1
        "com.thegardaro.catquest.mew_04", // mew naked cat
        "com.thegardaro.catquest.mew_05", // mew nine lives
    };

	/// <summary>
	/// Aligned with achIds by index, and Activate reads fProgressStats[i] for every non-null id, so
	/// this array must be at least as long. A non-null entry names the Steam float stat that
	/// receives the 0 to 100 percentage.
	/// </summary>
	private FloatProgressStat[] fProgressStats = new FloatProgressStat[] 
	{
		new FloatProgressStat("player_level_percent", 0f),
		new FloatProgressStat("dungeons_cleared_percent", 0f), 
		new FloatProgressStat("mainquests_completed_percent", 0f),
		new FloatProgressStat("sidequests_completed_percent", 0f),
		new FloatProgressStat("skills_learned_percent", 0f),
		new FloatProgressStat("equipments_obtained_percent", 0f),
        null,
        null,
        null,
        null,
        null,
        null,
        null
	};
	/// <summary>
	/// Uses the same index alignment as fProgressStats. A non-null entry names the Steam int stat
	/// that receives the raw clamped count.
	/// </summary>
	private UIntProgressStat[] iProgressStats = new UIntProgressStat[]
	{
		new UIntProgressStat("player_level", 0),
		new UIntProgressStat("dungeons_cleared", 0), 
		new UIntProgressStat("mainquests_completed", 0),
		new UIntProgressStat("sidequests_completed", 0),
		new UIntProgressStat("skills_learned", 0),
		new UIntProgressStat("equipments_obtained", 0),
        null,
        null,
        null,
        null,
        null,
        null,
        null
    };

    /// <summary>
    /// Read by fixed position in SetupAchievementEvents (0 for level through 6 for monuments), not
    /// by AchievementId.
    /// </summary>
    private int[] achMax = new int [] 
    {
		99, // 99 lvl
		52, // 52 cave
		12, // 12 mainquest
        62, // 62 sidequest
        7, // 7 skill
        66, // 66 equipment
        15, // 15 monument
    };

	/// <summary>
	/// Callbacks waiting for an authentication result; OnAuthenticate invokes them and then empties
	/// the list.
	/// </summary>
	private List<Action<bool>> authCallbacks = new List<Action<bool>>();

	#region Mono Event Handlers
	private void Awake()
	{
        instance = this;
        // Must run before Authenticate, since it installs SteamworksPlatform as Social.Active and
        // creates the local user that Social.localUser then returns.
        SteamworksPlatform.Activate(ref achIds, ref fProgressStats, ref iProgressStats);
        Authenticate(null);
	}

	private void Start()
	{
        // Subscriptions wait for Start so that every Awake, including the Activate call above, has
        // already run.
        SetupAchievementEvents();
	}
    #endregion

    /// <summary>
    /// If Steam is initialized, the callback runs at once with true. Otherwise the callback is
    /// queued and Social.localUser.Authenticate is called; the Steam platform answers synchronously
    /// with its initialized flag, so OnAuthenticate flushes the queue before this returns. A null
    /// callback is allowed and only triggers the attempt.
    /// </summary>
    public void Authenticate(Action<bool> callback)
    {
		Debug.Log ("attempt to authenticate");
        if(Social.localUser.authenticated)
        {
            Debug.Log ("authenticated");
            if(callback != null) {
                callback(true);
            }
        }
        else
        {
			Debug.Log ("pending auth, add callback");
            if(callback != null)
                authCallbacks.Add(callback);

            Social.localUser.Authenticate (OnAuthenticate);
        }
    }

    public void ShowAchievementsUI()
    {
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((bool success) => {
                if (success)
                {
                    Social.ShowAchievementsUI();
                }
            });
        }
        else
        {
            Social.ShowAchievementsUI();
        }
    }

	/// <summary>
	/// progress is a percentage. SteamworksPlatform looks up the achievement by id, writes the
	/// value to its float stat if it has one, and flags stats to be stored on a later Update.
	/// </summary>
	public void ReportProgress(AchievementId id, double progress)
	{
        if (Social.localUser.authenticated)
        {
            string achId = achIds[(int) id];
            if (!string.IsNullOrEmpty(achId))
            {
                SteamworksPlatform.ReportProgress(achId, progress);
            }
        }
	}

	/// <summary>
	/// In a development build, progress is replaced by max, so the int stat is written as the full
	/// target.
	/// </summary>
	public void ReportUIntProgress(AchievementId id, uint progress, uint max)
	{
        if (Debug.isDebugBuild)
        {
            progress = max;
        }

        if (Social.localUser.authenticated)
        {
            string achId = achIds[(int)id];
            if (!string.IsNullOrEmpty(achId))
            {
                SteamworksPlatform.ReportUIntProgress(achId, progress, max);
            }
        }
	}

	public void UnlockAchievement(AchievementId id)
	{
        if (Social.localUser.authenticated)
        {
            string achId = achIds[(int) id];
            if (!string.IsNullOrEmpty(achId))
            {
                SteamworksPlatform.UnlockAchievement(achId);
            }
        }
	}

    public void ResetAchievements()
    {
        // Resets every Steam stat and achievement for this user, then requests current stats again
        // to refresh the cached state.
        SteamworksPlatform.DebugReset();
    }

    #region Event Handlers

    /// <summary>
    /// Runs each queued callback in order with the same result; clearing afterwards means a later
    /// Authenticate call starts a fresh queue.
    /// </summary>
    private void OnAuthenticate(bool success)
    {
		for (int i = 0; i < authCallbacks.Count; i++) {
            authCallbacks[i].Invoke(success);
		}
		authCallbacks.Clear();
    }

    private void OnAchievementsLoaded(IAchievement[] achievements)
    {
        cachedAchievements = achievements;
    }

    #endregion

    #region Achievement events
    private void SetupAchievementEvents()
    {
        Debug.Log("GBSocialManager::SetupAchievementEvents");
        #region Player level 99
        // Example: level 50 gives 50 / 99 * 100 ≈ 50.51 percent and count 50, while level 120 is
        // clamped to 99 and gives 100 percent.
        Game.instance.gameData.player.progression.level.Subscribe(v =>
        {
            int max = achMax[0];
            v = Mathf.Clamp(v, 0, max);
            if (v <= max)
            {
                double progress = (double) v / (double) max * 100F;
                ReportProgress(AchievementId.Level99, progress);
                ReportUIntProgress(AchievementId.Level99, (uint) v, (uint) max);
            }
        });
        #endregion

        #region All Cave / Dungeon
        // ObserveCountChanged emits the collection's new count, so v is the number of completed
        // caves; 26 of 52 reports 50 percent.
        Game.instance.gameData.player.meta.cavesCompleted.ObserveCountChanged ().Subscribe (v => 
        {
			int max = achMax[1];
			v = Mathf.Clamp(v, 0, max);
            if (v <= max)
            {
                double progress = (double)v / (double)max * 100F;
                ReportProgress(AchievementId.ClearAllDungeons, progress);
                ReportUIntProgress(AchievementId.ClearAllDungeons, (uint)v, (uint)max);
            }
        });
        #endregion

        #region All Main/Side Quests
        // The emitted count is not used. Main and side quest totals are asked from the quest
        // manager, and both achievements are updated on any change. For example, 6 main quests
        // report 6 / 12 * 100 = 50 percent.
        Game.instance.gameData.player.meta.questsCompleted.ObserveCountChanged ().Subscribe (e => 
        {
            int max;
            int progress;
            max = achMax[2];
            progress = Game.instance.questManager.GetMainQuestsCompletedCount();
            progress = Mathf.Clamp(progress, 0, max);
            if(progress <= max)
            {
                double mpProgress = (double)progress / (double)max * 100F;
                ReportProgress(AchievementId.CompleteAllMQ, mpProgress);
                ReportUIntProgress(AchievementId.CompleteAllMQ, (uint)progress, (uint)max);
            }

            max = achMax[3];
            progress = Game.instance.questManager.GetSideQuestsCompletedCount();
            progress = Mathf.Clamp(progress, 0, max);
            if(progress <= max)
            {
                double sqProgress = (double)progress / (double)max * 100F;
                ReportProgress(AchievementId.CompleteAllSQ, sqProgress);
                ReportUIntProgress(AchievementId.CompleteAllSQ, (uint)progress, (uint)max);
            }
        });
        #endregion

        #region All Skills
        // Follows the same percentage and count path as caves, against a target of 7 skills.
        Game.instance.gameData.player.skills.obtained.ObserveCountChanged ().Subscribe (v => 
        {
            int max = achMax[4];
            v = Mathf.Clamp(v, 0, max);
            if (v <= max)
            {
                double progress = (double)v / (double)max * 100F;
                ReportProgress(AchievementId.ObtainedAllSkills, progress);
                ReportUIntProgress(AchievementId.ObtainedAllSkills, (uint)v, (uint)max);
            }
        });
        #endregion

        #region All Equipments
        Game.instance.gameData.player.equipment.obtained.ObserveCountChanged ().Subscribe (v => 
        {
			int max = achMax[5];
            v = Mathf.Clamp(v, 0, max);
            if (v <= max)
            {
                double progress = (double)v / (double)max * 100F;
                ReportProgress(AchievementId.ObtainedAllEquipments, progress);
                ReportUIntProgress(AchievementId.ObtainedAllEquipments, (uint)v, (uint)max);
            }

            // Counts obtained equipment with ids 70, 71 and 72; once all three are found, the old
            // master achievement is unlocked.
            int mewCount = 0;
            foreach (Equipment eq in Game.instance.gameData.player.equipment.obtained.Values)
            {
                if (eq.id == 70 || eq.id == 71 || eq.id == 72)
                {
                    mewCount++;
                }
                if (mewCount == 3)
                {
                    UnlockAchievement(AchievementId.MewTheOldMaster);
                }
            }
        });
        #endregion

        #region All Monuments
        Game.instance.gameData.player.meta.monumentsVisited.ObserveCountChanged ().Subscribe (v => 
        {
            int max = achMax[6];
            v = Mathf.Clamp(v, 0, max);
            if (v <= max)
            {
            }
        });
        #endregion

        #region Mew's Chalenge Completed
        // Only questline completion events pass the filter. In a mew game, each active modifier
        // unlocks its own achievement, so one completion can unlock several.
        Game.gameStream.EventsOfType<QuestEvent>()
            .Where(e => e.type == QuestEvent.EventType.QUESTLINE_COMPLETE)
            .Subscribe(e => 
        {
            if (Game.instance.gameData.mew.isMewGame)
            {
                if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.FurryArmored))
                {
                    UnlockAchievement(AchievementId.MewFurryArmored);
                }
                if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.LevelOne))
                {
                    UnlockAchievement(AchievementId.MewLevelOne);
                }
                if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.NakedCat))
                {
                    UnlockAchievement(AchievementId.MewNakedCat);
                }
                if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.NineLives))
                {
                    UnlockAchievement(AchievementId.MewNineLives);
                }
                if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.StrongerEnemies))
                {
                    UnlockAchievement(AchievementId.MewStrongerEnemies);
                }
            }
        });
        #endregion 
    }
    #endregion
}
