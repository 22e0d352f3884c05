/*
 * Holds tuning values as one ScriptableObject asset, with settings grouped into nested
 * serializable classes that Unity shows as foldouts. Nothing here computes anything; it only
 * stores numbers, colors and references for other code to read. Field initializers are the
 * defaults for a new instance, and values saved in the asset replace them. Fields without an
 * initializer default to zero, false, or an all-zero color.
 */
using UnityEngine;

[System.Serializable]
public class GameValues : ScriptableObject
{
	/// <summary>
	/// One camera setup; five instances below hold one per device profile. Which one applies, and
	/// how the two force flags affect that, is decided outside this class.
	/// </summary>
	[System.Serializable]
	public class CameraConfig
	{
		public Vector3 rotation;
		public float fieldOfView;
		public Vector2 offset;
		public float uiScale;
	}

	/// <summary>
	/// The Header attribute only adds an inspector label above cameraForceSmallDevice; it does not
	/// change serialization.
	/// </summary>
	[Header("Camera Configs")]
	public bool cameraForceSmallDevice;
	public bool cameraForceLargeDevice;
	public CameraConfig switchConsoleCamera;
	public CameraConfig switchHandheldCamera;
	public CameraConfig smallMobileCamera;
	public CameraConfig largeMobileCamera;
	public CameraConfig pcCamera;

	/// <summary>
	/// Each group below is a [Serializable] plain class, so Unity stores its fields inside this
	/// asset rather than as a separate object.
	/// </summary>
	public GameValues.ConfigVars config;

	public GameValues.ChestCost chestCost;

	public GameValues.CameraShake cameraShake;

	public GameValues.Tints tints;

	public GameValues.PlayerStats playerStats;

	public GameValues.Visuals visuals;

	public GameValues.Typography typography;

	public GameValues.Colors colors;

	public GameValues.PanelSystem panelSystem;

	public GameValues.Enemy enemy;

	public GameValues.Audio audio;

    public GameValues.Materials materials;

    public GameValues.MewGameConfig mewGameConfig;

	[System.Serializable]
	public class ConfigVars
	{
		/// <summary>
		/// touchAttackMoveDelay has no initializer, so it is 0 unless the asset sets it.
		/// </summary>
		public float touchAttackMoveDelay;
		public int arcaneTempleRegenAmount = 1;
		public float arcaneTempleRegenInterval = 1f;

        public int equipmentLevelCap = 99;
	}

	[System.Serializable]
	public class ChestCost
	{
		public int regular;
		public int gold;
		public int cosmetic;
	}

	/// <summary>
	/// Settings is reused for three strength presets, light, medium and strong. EnemyOnHitShake has
	/// the same three fields but is a separate type.
	/// </summary>
	[System.Serializable]
	public class CameraShake
	{
		[System.Serializable]
		public class Settings
		{
			public float duration;
			public Vector3 strength;
			public int vibrato;
		}

		public GameValues.CameraShake.Settings light;
		public GameValues.CameraShake.Settings medium;
		public GameValues.CameraShake.Settings strong;
	}

	[System.Serializable]
	public class Tints
	{
		public Color hitEffectTint;
		public Color coldEffectTint;
		public Color burnEffectTint;
		public Color cattrapEffectTint;
		public Color lowHealthEffectTint;
		public Color buttonHighlightTint;
		public Color tabSelectedTint;
	}

	[System.Serializable]
	public class PlayerStats
	{
		/// <summary>
		/// These defaults apply only to a fresh instance, since values serialized in the asset take
		/// precedence.
		/// </summary>
		public float dashCommandQueueTime = 0.25f;
		public float dashDistance = 0.4f;
		public float moveSpeed = 2.1f;
		public float flyingMoveSpeed = 3f;
		public float chargeDistance;

		/// <summary>
		/// The base stats and per-level multipliers default to 0 unless set in the asset.
		/// </summary>
		public int baseHealth;
		public int baseAttack;
		public int baseMagic;

		public float healthMultiplierPerLevel;
		public float attackMultiplierPerLevel;
		public float magicMultiplierPerLevel;

		public int baseMana;
		public int maxMana;

		public int levelToMana;
		public int startingGold;
        /// <summary>
        /// The default 0.05 is used only when the asset has no saved value for this field.
        /// </summary>
        public float equipmentStatMultiplier = 0.05f;

        public int levelCap = 999;
    }

	[System.Serializable]
	public class Visuals
	{
		/// <summary>
		/// The four animation settings are nested classes that are also declared at the top level
		/// of GameValues, not inside Visuals.
		/// </summary>
		public GameValues.PlayerOnHitAnim playerOnHitAnim;
		public GameValues.EnemyOnHitShake enemyOnHitShake;
		public GameValues.EnemyOnHitPushback enemyOnHitPushback;
		public GameValues.PlayerDyingAnim playDyingAnim;
		public float monsterSpawningFadeDuration = 0.5f;
		public float monsterDyingFadeDuration = 0.5f;
		public float bossDyingFadeDuration = 5f;
		public float nonBossDyingFadeDuration = 1.5f;
		public float metaMarkerFadeDuration = 0.35f;
		public float moveMarkerScaleFrom = 0.3f;
		public float moveMarkerScaleTo = 1.3f;
		public float zoomOutDistance = -20f;
		public float zoomOutDuration = 0.75f;
		public float zoomInDuration = 0.75f;

		/// <summary>
		/// Color32 converts to Color by dividing each byte by 255. So alpha 50 becomes about 0.196,
		/// 120 about 0.47, 150 about 0.588 and 255 exactly 1, and black RGB stays 0.
		/// </summary>
		public Color pcSkillCircleColor =  new Color32(0, 0, 0, 50);
        public Color pcSkillCirclePulseColor = new Color32(0, 0, 0, 120);
        public Color mobileSkillCircleColor = new Color32(0, 0, 0, 150);
        public Color mobileSkillCirclePulseColor = new Color32(0, 0, 0, 255);
    }

	[System.Serializable]
	public class PlayerDyingAnim
	{
		[Tooltip("The percentage of max health below which the dying overlay starts flashing")]
		public float dyingThreshold = 0.3f;

		[Tooltip("The interval for overlay from alpha 0 to 1")]
		public float flashInterval = 0.75f;

		[Tooltip("Time taken for the dying overlay to disappear when the player is no longer dying")]
		public float fadeOutDuration = 0.25f;

		public float pulseDuration = 2f;
	}

	[System.Serializable]
	public class PlayerOnHitAnim
	{
		public float interval;
	}

	[System.Serializable]
	public class EnemyOnHitShake
	{
		public float duration;
		public Vector3 strength;
		public int vibrato;
	}

	[System.Serializable]
	public class EnemyOnHitPushback
	{
		public float interval;
		public float duration;
		public float force;
	}

	[System.Serializable]
	public class Typography
	{
		public Color goldTextColor;
		public Color expTextColor;
		public Color greenTextColor;
		public Color brownTextColor;
		public Color redTextColor;
		public Color lightGreenTextColor;
		public Color mediumGreenTextColor;
		public Color lightBrownTextColor;
	}

	[System.Serializable]
	public class Colors
	{
		public Color enemyFlashColor;
		public Color normalLineColor;
		public Color blockedLineColor;
		public Color targetingLineColor;
		public Color blockedTargetingLineColor;
		public Color overworldBackgroundColor;
		public Color caveBackgroundColor;
		public Color iceCaveBackgroundColor;
		
		public Color dungeonBackgroundColor;
		public Color arcaneTempleBackgroundColor;
		public Color kitsBackgroundColor;
        /// <summary>
        /// Converted to Color, this is about (1, 0.78, 0, 1).
        /// </summary>
        public Color scrollListItemUnderlayColor = new Color32(255, 199, 0, 255);
    }

	[System.Serializable]
	public class PanelSystem
	{
		public float panelFadeTime;

		[Tooltip("Time taken for the message panel to be shown")]
		public float messagePanelShowTime = 0.35f;

		[Tooltip("Time taken for the message panel to be hidden")]
		public float messagePanelHideTime = 0.25f;

		[Tooltip("Time taken to display the message")]
		public float messagePanelDisplayTime = 1f;

		[Tooltip("Time taken to display the dialog")]
		public float dialogPanelShowTime = 0.35f;

		[Tooltip("Time taken to display the dialog")]
		public float dialogPanelHideTime = 0.25f;

		[Tooltip("Time taken to display the dialog")]
		public float dialogPanelDisplayTime = 1f;

		/// <summary>
		/// Neither beep setting has a tooltip. Their defaults are 1 for dialogCharsPerBeep and 0.04
		/// for dialogBeepInterval.
		/// </summary>
		public float dialogCharsPerBeep = 1f;
		public float dialogBeepInterval = 0.04f;
	}

	[System.Serializable]
	public class Enemy
	{
		public int highLevelThreshold = 10;
	}

	[System.Serializable]
	public class Audio
	{
		public float fadeOutDuration = 0.5f;
	}

    [System.Serializable]
    public class Materials
    {
        /// <summary>
        /// This is a reference to a Material asset, so the asset must assign it; otherwise it stays
        /// null.
        /// </summary>
        public Material enemyBodySpriteMaterial;
    }

    [System.Serializable]
	public class MewGameConfig
	{
		/// <summary>
		/// No field in this group has an initializer, so the multipliers start at 0 rather than 1
		/// until the asset sets them.
		/// </summary>
		public float enemyHpMultiplier;
		public float enemyAttackMultiplier;
		public float enemyMagicMultiplier;

		public int numberOfLives;

		public float goldMultiplier;


		public int goldRewardPerMod;
		public int expRewardPerMod;
	}
}
