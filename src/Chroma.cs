/*
 * Drives keyboard lighting through the native Chroma plugin. Awake initializes the plugin, and
 * Start plays the base looping composite and subscribes to skill-use events and health changes.
 * Health changes switch ActiveComposite between the base and low-health composites. Update
 * restarts that composite whenever no skill keyboard animation is playing, so a skill effect takes
 * over briefly and lighting then falls back. OnApplicationQuit uninitializes the plugin.
 */
using System.Collections.Generic;
using ChromaSDK;
using UniRx;
using UnityEngine;

public class Chroma : MonoBehaviour
{
    private static string ActiveComposite           = BaseComposite;
    private static readonly string BaseComposite    = "RazerGreen";
    private static readonly string LowHealthComposite = "LowHealth";

    private static string ActiveKeyboardAnimation       = BaseKeyboardAnimation;
    private static readonly string BaseKeyboardAnimation = "RazerGreen_Keyboard.chroma";
    private static readonly string LowHealthKeyboardAnimation = "LowHealth_Keyboard.chroma";

    /// <summary>
    /// Keyboard animation files that Update polls to tell whether a skill effect is still running.
    /// </summary>
    private List<string> anims = new List<string>
    {
        "SkillFlamepurr_Keyboard.chroma",
        "SkillLightnyan_Keyboard.chroma",
        "SkillFreezepaw_Keyboard.chroma",
        "SkillHealingPaw_Keyboard.chroma",
        "SkillCattrap_Keyboard.chroma",
        "SkillPurrserk_Keyboard.chroma",
        "SkillAstropaw_Keyboard.chroma"
    };

    /// <summary>
    /// Composite names PlayAnimation accepts; any other name is ignored.
    /// </summary>
    private List<string> compositeAnims = new List<string>
    {
        "SkillFlamepurr",
        "SkillLightnyan",
        "SkillFreezepaw",
        "SkillHealingPaw",
        "SkillCattrap",
        "SkillPurrserk",
        "SkillAstropaw"
    };

    private void Awake()
	{
		UnityNativeChromaSDK.Init();
		return;
	}
    
    void Start()
    {
        if (UnityNativeChromaSDK.PluginIsInitialized() && UnityNativeChromaSDK.IsPlatformSupported())
        {
            UnityNativeChromaSDK.PlayComposite(BaseComposite, true);

            Game.gameStream.EventsOfType<SkillEvent>()
                .Where(e => e.type == SkillEvent.EventType.USED)
                .Subscribe(e =>
                {
                    // Used-skill events with no skill are skipped.
                    if(e.skill != null)
                        PlayAnimation(e.skill.data.chromaAnimationName, false);
                });

            //health
            Game.instance.gameData.player.combat.currentHealth.Subscribe(v =>
            {
                // Low health means health below a fraction of max hp, e.g. threshold 0.25 and hp
                // 100 pick LowHealth at 24 and the base composite at 25.
                ActiveComposite = v < Game.instance.staticGameData.values.visuals.playDyingAnim.dyingThreshold * Game.instance.gameData.player.combat.hp.Value ? LowHealthComposite : BaseComposite;
            });
        }
	}

	void Update()
	{
		bool noSkillAnimationPlaying = true;

		for (int i = 0, count = anims.Count; i < count; ++i)
		{
			// The &= keeps the flag false once any skill animation is found playing.
			noSkillAnimationPlaying &= !UnityNativeChromaSDK.IsPlaying(anims[i]);
		}

		if (noSkillAnimationPlaying)
		{
		    // Restart only after the active composite's keyboard file has stopped, so a running
		    // loop is not restarted every frame.
		    if ((ActiveComposite == BaseComposite && !UnityNativeChromaSDK.IsPlaying(BaseKeyboardAnimation))
		         || ActiveComposite == LowHealthComposite && !UnityNativeChromaSDK.IsPlaying(LowHealthKeyboardAnimation))
		    {
		        UnityNativeChromaSDK.PlayComposite(ActiveComposite, true);    
		    }
		}
    }

    void OnApplicationQuit()
	{
		// uninitialize
		UnityNativeChromaSDK.Uninit();
	}

    void PlayAnimation(string compositeName, bool loop)
    {
        // Names not in the list, including null, return without playing anything.
        if (!compositeAnims.Contains(compositeName))
        {
            return;
        }

        if (!UnityNativeChromaSDK.PluginIsInitialized() || !UnityNativeChromaSDK.IsPlatformSupported())
        {
            return;
        }                   

        UnityNativeChromaSDK.PlayComposite(compositeName, loop);
    }

}
