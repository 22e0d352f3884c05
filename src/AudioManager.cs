/*
 * Plays music, ambience, effects and chimes through a pool of AudioSource components that grows on
 * demand, routing each source to its own mixer group. Awake indexes the clip definitions by id,
 * and Start builds the pool, binds the reactive volume settings and subscribes to the game's event
 * stream. Music requests are queued and resolved once per frame in Update, where only the latest
 * request counts and a different track replaces the current one with a fade. One music handle and
 * one ambience handle are kept as shared state; UpdateVolume rescales only those two, while
 * effects and chimes keep the volume they started with.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;

public class AudioManager : MonoBehaviour {
  static readonly string MasterVolumeKey = "MasterVolume";
  static readonly string MusicVolumeKey = "MusicVolume";
  static readonly string EffectsVolumeKey = "EffectsVolume";
  static readonly string ChimesVolumeKey = "ChimesVolume";
  static readonly string AmbienceVolumeKey = "AmbienceVolume";

  /// <summary>
  /// One playable sound definition, looked up by id; several clips give a random pick on each play.
  /// </summary>
  [Serializable]
  public class AudioClipInfo {
    public string id;
    public AudioClip[] clips;
    /// <summary>
    /// Base level, multiplied by the music or effects slider when playback starts.
    /// </summary>
    public float volume;
    public bool loop;
    /// <summary>
    /// Half-width of the random pitch range around 1 used by PlayEffect; 0.1 gives a pitch between
    /// 0.9 and 1.1.
    /// </summary>
    public float pitchRandomness;
  }

  /// <summary>
  /// Pairs a pooled source with the definition it plays, so the volume can be rescaled and the
  /// sound stopped later.
  /// </summary>
  public class AudioHandle {
    public AudioSource source;
    public AudioClipInfo info;
  }

  /// <summary>
  /// Drives AudioListener.volume directly, so it scales all output at once, not one mixer group.
  /// </summary>
  public FloatReactiveProperty masterVolume;
  public FloatReactiveProperty musicVolume;
  public FloatReactiveProperty effectsVolume;
  [SerializeField]
  AudioMixerGroup master;
  [SerializeField]
  AudioMixerGroup music;
  [SerializeField]
  AudioMixerGroup effects;
  [SerializeField]
  AudioMixerGroup chimes;
  [SerializeField]
  AudioMixerGroup ambience;
  [SerializeField]
  AudioListener listener;
  [SerializeField]
  List<AudioClipInfo> clipInfos;

  /// <summary>
  /// Filled in Awake; every play method reads it through GetAudioClipInfo.
  /// </summary>
  Dictionary<string, AudioClipInfo> indexedClipInfos = new Dictionary<string, AudioClipInfo>();

  /// <summary>
  /// Sources created up front in Start; GetAudioSource adds more when all of these are busy.
  /// </summary>
  const int PreloadAudioSourceCount = 16;
  List<AudioSource> sources = new List<AudioSource>(); 
  /// <summary>
  /// Written by PlayMusic and drained in Update; only its last entry is used.
  /// </summary>
  List<string> musicQueue = new List<string>();
  List<string> effectQueue = new List<string>();

  /// <summary>
  /// The track Update compares new requests against, and the one UpdateVolume rescales.
  /// </summary>
  AudioHandle currentMusicHandle;
  AudioHandle nextMusicHandle;
  /// <summary>
  /// Ambience is replaced in place, so at most one ambience track is tracked at a time.
  /// </summary>
  AudioHandle currentAmbienceHandle;

  void Awake() {
    foreach (AudioClipInfo info in clipInfos) {
      // Dictionary.Add throws on a repeated id, so every id in clipInfos must be unique.
      indexedClipInfos.Add(info.id, info);
    }
  }

  void Start() {
    for (int i = 0; i < PreloadAudioSourceCount; i++) {
      AudioSource source = gameObject.AddComponent<AudioSource>();
      source.playOnAwake = false;
      source.spatialBlend = 0;
      sources.Add(source);
    }    

    // A UniRx reactive property sends its current value on Subscribe, so these handlers also run
    // once right away.
    masterVolume.Subscribe(v => {
      AudioListener.volume = v;
    });
    musicVolume.Subscribe(f => {
      UpdateVolume();
    });
    effectsVolume.Subscribe(f => {
      UpdateVolume();
    });
    // Muted settings load as 0 instead of the stored level, so the saved volume stays untouched.
    musicVolume.Value = Game.instance.settings.IsMusicMuted ? 0 : Game.instance.settings.MusicVolume;
    effectsVolume.Value = Game.instance.settings.IsSFXMuted ? 0 : Game.instance.settings.SFXVolume;

    InitAudioEvents();
    UpdateVolume();
  }

  void Update() {
    if (musicQueue.Count > 0) {
      // Several requests in one frame collapse to the newest; earlier ones are dropped when the
      // queue is cleared.
      string soundId = musicQueue[musicQueue.Count - 1];

      if (currentMusicHandle != null) {
        // Play next.
        if (soundId != currentMusicHandle.info.id) {
          if (soundId == SoundEffect.Empty) {
            StopMusic();
          } else {
            // StopMusic clears currentMusicHandle before _PlayMusic, which lets _PlayMusic
            // register the new handle as current.
            StopMusic();

            currentMusicHandle = _PlayMusic(soundId);
          }
        }
      } else {
        currentMusicHandle = _PlayMusic(soundId);
      }

      musicQueue.Clear();
    }
  }

  /// <summary>
  /// Skips the queue; the handle only becomes current when no track is current, so otherwise the
  /// caller must stop it.
  /// </summary>
  public AudioHandle PlayMusicImmediate(string id) {
    return _PlayMusic(id);
  }

  public void PlayMusic(string id) {
    musicQueue.Add(id);
  }

  public void PlayAmbience(string id) {
    AudioClipInfo info = GetAudioClipInfo(id);
    AudioSource source = GetAudioSource();

    source.outputAudioMixerGroup = ambience;
    source.clip = PickClip(info);
    source.loop = info.loop;
    source.volume = info.volume * effectsVolume.Value;
    source.pitch = 1;
    // The new source starts before the old one fades, so the two crossfade.
    source.Play();

    if (currentAmbienceHandle != null) {
      // Passes a copy because the fade's completion callback reads handle.source later; handing
      // over the live handle, which is reassigned on the next lines, would stop the new source
      // instead.
      StopMusic(new AudioHandle { source = currentAmbienceHandle.source, info = currentAmbienceHandle.info });
      currentAmbienceHandle.source = source;
      currentAmbienceHandle.info = info;
    } else {
      currentAmbienceHandle = new AudioHandle { source = source, info = info };
    }
  }

  public void StopAmbience() {
    if (currentAmbienceHandle != null) {
      StopMusic(currentAmbienceHandle);
      currentAmbienceHandle = null;
    }
  }

  public AudioHandle PlayEffect(string id) {
    AudioClipInfo info = GetAudioClipInfo(id);
    AudioSource source = GetAudioSource();
  
    source.outputAudioMixerGroup = effects;
    source.clip = PickClip(info);
    source.loop = info.loop;
    source.volume = info.volume * effectsVolume.Value;
    // Each call picks a new pitch, so repeated effects vary.
    source.pitch = UnityEngine.Random.Range(1 - info.pitchRandomness, 1 + info.pitchRandomness);
    source.Play();
  
    // Not tracked anywhere, so later slider changes don't affect this source.
    return new AudioHandle { source = source, info = info };
  }

  public AudioHandle PlayChime(string id) {
    AudioClipInfo info = GetAudioClipInfo(id);
    AudioSource source = GetAudioSource();
  
    source.outputAudioMixerGroup = chimes;
    source.clip = PickClip(info);
    source.loop = info.loop;
    source.volume = info.volume * effectsVolume.Value;
    source.pitch = 1;
    source.Play();
  
    return new AudioHandle { source = source, info = info };
  }
  /// <summary>
  /// Clears the current handle at once, even while the fade is still running.
  /// </summary>
  public void StopMusic(float duration = 0.5f) {
    if (currentMusicHandle != null) {
      StopMusic(currentMusicHandle, duration);
      currentMusicHandle = null;
    }
  }

  public void StopMusic(AudioHandle handle, float duration = 0.5f) {
    if (duration > 0) {
      // Cancels any earlier fade on this source so two tweens don't fight over its volume.
      handle.source.DOKill();
      
      handle.source.
      DOFade(0, duration).OnComplete(() => {
        handle.source.Stop();
      });
    } else {
      // A duration of zero or less stops at once with no fade.
      handle.source.Stop();
    }
  }

  /// <summary>
  /// Returns the first idle source, so idle ones are reused in list order; the pool only grows and
  /// is never trimmed.
  /// </summary>
  public AudioSource GetAudioSource() {
    for (int i = 0; i < sources.Count; i++) {
      if (!sources[i].isPlaying) {
        return sources[i];
      }
    }

    // Expand the source list.
    AudioSource source = gameObject.AddComponent<AudioSource>();
    source.playOnAwake = false;
    source.spatialBlend = 0;
    sources.Add(source);
  
    return source;
  }

  public AudioClipInfo GetAudioClipInfo(string id) {
    AudioClipInfo info;
    // Returns null for an unknown id.
    return indexedClipInfos.TryGetValue(id, out info) ? info : null;
  }

  AudioClip PickClip(AudioClipInfo info) {
    if (info.clips.Length == 1) {
      return info.clips[0];
    } else if (info.clips.Length > 1) {
      // The int overload of Random.Range excludes the upper bound, so three clips give index 0, 1
      // or 2.
      return info.clips[UnityEngine.Random.Range(0, info.clips.Length)];
    }

    // No clips leaves the source with no clip.
    return null;
  }

  AudioHandle _PlayMusic(string id) {
    AudioClipInfo info = GetAudioClipInfo(id);
    AudioSource source = GetAudioSource();
    AudioHandle handle = new AudioHandle { source = source, info = info };

    source.outputAudioMixerGroup = music;
    source.clip = PickClip(info);
    source.loop = info.loop;
    // Uses the music slider, unlike the other play methods, which use the effects slider.
    source.volume = info.volume * musicVolume.Value;
    source.pitch = 1;
    source.Play();

    if (currentMusicHandle == null) {
      currentMusicHandle = handle;
    }

    return handle;
  }

  void InitAudioEvents() {
    var stream = Game.gameStream;

    // Stop music and ambience.
    stream
      .EventsOfType<SystemEvent>()
      .Where(e => e.type == SystemEvent.EventType.RESET)
      .Subscribe(e => {
        // A reset stops music and ambience with the default half-second fade.
        StopMusic();
        StopAmbience();
      });


    // Music Player
    stream
      .EventsOfType<SceneEvent>()
      .Where(e => e.type == SceneEvent.EventType.TransitionStarted)
      .Subscribe(e => {
        // Stops audio as the transition begins, so the entered scene starts from silence.
        StopMusic();
        StopAmbience();
      });

    // Music Player
    stream
      .EventsOfType<SceneEvent>()
      .Where(e => e.type == SceneEvent.EventType.Entered)
      .Subscribe(e => {  
        string musicId = null;
        string ambienceId = null;

        // Scene types not listed leave both ids null, so no music or ambience is started after the
        // stop at transition.
        switch (Game.instance.sceneManager.currentScene.type) {
          case SceneType.Cave:
          case SceneType.IceCave:
            musicId = SoundEffect.CaveMusic;
            break;
          case SceneType.Dungeon:
            musicId = SoundEffect.DungeonMusic;
            break;          
          case SceneType.KitCat:
            musicId = SoundEffect.KitCatMusic;
            ambienceId = SoundEffect.KitcatAmbience;
            break;
          case SceneType.Temple:
            musicId = SoundEffect.TempleMusic;
            break;
        }

        if (!string.IsNullOrEmpty(musicId)) {
          PlayMusic(musicId);
        }
        if (!string.IsNullOrEmpty(ambienceId)) {
          PlayAmbience(ambienceId);
        }
      });

    stream
      .EventsOfType<SceneEvent>()
      .Where(e => e.type == SceneEvent.EventType.Exited)
      .Subscribe(e => {
        // Leaving a scene always returns to a random overworld track plus overworld ambience.
        PlayOverworldMusic();
        PlayAmbience(SoundEffect.OverworldAmbience);
      });

    // Quest Audio
    stream
      .EventsOfType<QuestEvent>()
      .Where(e => e.type == QuestEvent.EventType.PLAY_SOUND)
      .Subscribe(e => {
        var soundBlock = e.block as SoundBlock;

        switch (soundBlock.type) {
          case SoundType.Music: {
            // The Empty id just fades out the current music with the block's fade time.
            if (soundBlock.soundId == SoundEffect.Empty) {
              // Stop the current music.
              if (currentMusicHandle != null) {
                StopMusic(currentMusicHandle, soundBlock.fade);
                currentMusicHandle = null;
              }
            } else {
              // Stop the current music.
              if (currentMusicHandle != null) {
                StopMusic(currentMusicHandle, soundBlock.fade);
                currentMusicHandle = null;
              }

              // Waits for the fade to finish before queuing, so with a fade of 2 the new track is
              // picked up by the first Update after 2 seconds.
              Observable.Timer(TimeSpan.FromSeconds(soundBlock.fade)).Subscribe(e2 => {  
                PlayMusic(soundBlock.soundId);
              });
            }
          } break;
          case SoundType.Effect: {
            PlayEffect(soundBlock.soundId);
          } break;
          case SoundType.Chime: {
            PlayChime(soundBlock.soundId);
          } break;
          default:
            // A sound block type with no case here only logs an error.
            Debug.LogError("fell through!");
            break;
        }
      });


    stream
      .EventsOfType<QuestEvent>()
      .Where(e => e.type == QuestEvent.EventType.QUEST_COMPLETE)
      .Subscribe(e => {
        PlayChime(SoundEffect.QuestComplete);
      });

    // Skill Audio
    stream
      .EventsOfType<SkillEvent>()
      .Where(e => e.type == SkillEvent.EventType.USED)
      .Subscribe(e => {
        if (!string.IsNullOrEmpty(e.skill.data.sfxId)) {
          PlayEffect(e.skill.data.sfxId);
        }
      });

    // Skill Action SFX
    stream
      .EventsOfType<SkillAction>()
      .Where(a => a.type == SkillAction.ActionType.EQUIP)
      .Subscribe(a => {
        PlayEffect(SoundEffect.EquipSkill);
      });

    stream
      .EventsOfType<SkillAction>()
      .Where(a => a.type == SkillAction.ActionType.UNEQUIP)
      .Subscribe(a => {
        PlayEffect(SoundEffect.UnequipSkill);
      });

    stream
      .EventsOfType<SkillAction>()
      .Where(a => a.type == SkillAction.ActionType.INVENTORY_EQUIP_SKILL)
      .Subscribe(a => {
        PlayButtonPress();
      });

    // Player SFX
    stream
      .EventsOfType<PlayerEvent>()
      .Where(e => e.type == PlayerEvent.EventType.LEVELED_UP)
      .ThrottleFrame(1)
      .Subscribe(e => {
        PlayEffect(SoundEffect.LevelUp);
      });

    stream
      .EventsOfType<PlayerEvent>()
      .Where(e => e.type == PlayerEvent.EventType.DIED)
      .Subscribe(e => {
        PlayChime(SoundEffect.GameOver);
      });


    // Combat SFX
    stream
      .EventsOfType<CombatEvent>()
      .Where(e => e.type == CombatEvent.EventType.ATTACK_RESOLVED)
      .Subscribe(e => {
        var target = e.target as Player;
        if (target != null) {
          // A hit on the player plays both sounds; any other target plays only GetHit.
          PlayEffect(SoundEffect.PlayerGetHit);
        }

        PlayEffect(SoundEffect.GetHit);
      });

    stream
      .EventsOfType<CombatEvent>()
      .Where(e => e.type == CombatEvent.EventType.SKILL_RESOLVED)
      .Subscribe(e => {
        // Plays the hit sound only when the summary reports a value below zero for defence or
        // health.
        if (e.summary.target.defence < 0 || e.summary.target.health < 0) {
          PlayEffect(SoundEffect.GetHit);
        }
      });

    stream
      .EventsOfType<EquipmentAction>()
      .Where(e => 
        e.type == EquipmentAction.ActionType.Equip || e.type == EquipmentAction.ActionType.TryUnequip
      )
    .Subscribe(e => {
      PlayEffect(SoundEffect.EquipItem);
    });

    stream
      .EventsOfType<PanelSystemEvent>()
      .Where(e => e.type == PanelSystemEvent.EventType.MESSAGE_SHOWN)
      .Subscribe(e => {
        PlayEffect(SoundEffect.MessageAppear);
      });

    stream
      .EventsOfType<PanelSystemEvent>()
      .Where(e => e.type == PanelSystemEvent.EventType.MESSAGE_HIDDEN)
      .Subscribe(e => {
        PlayEffect(SoundEffect.MessageHidden);
      });

    stream
      .EventsOfType<SystemEvent>()
      .Where(e => e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED)
      .Subscribe(e => {
        PlayEffect(SoundEffect.MessageAppear);
      });
    

    stream
      .EventsOfType<PlayerAction>()
      .Where(a => a.type == PlayerAction.ActionType.OPEN_INVENTORY || a.type == PlayerAction.ActionType.CLOSE_INVENTORY)
      .Subscribe(a => {
        PlayEffect(SoundEffect.ToggleInventory);
      });

    stream
      .EventsOfType<PlayerAction>()
      .Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP || a.type == PlayerAction.ActionType.CLOSE_MINIMAP)
      .Subscribe(a => {
        PlayEffect(SoundEffect.ToggleMinimap);
      });

    stream
      .EventsOfType<PlayerAction>()
      .Where(a => a.type == PlayerAction.ActionType.OPEN_SKILL_UI)
      .Subscribe(a => {
        PlayEffect(SoundEffect.OpenSkillUI);
      });


    stream
      .EventsOfType<CaveAction>()
      .Where(a => a.type == CaveAction.ActionType.ENTER).AsUnitObservable()
      .Merge(
        stream
        .EventsOfType<KitCatAction>()
          .Where(a => a.type == KitCatAction.ActionType.Enter).AsUnitObservable()
      )
      .Merge(
        stream
        .EventsOfType<TempleAction>()
          .Where(a => a.type == TempleAction.ActionType.Enter).AsUnitObservable()
      )
      .Subscribe(_ => {
        PlayEffect(SoundEffect.TransitScene);
      });

    stream
      .EventsOfType<CaveAction>()
      .Where(a => a.type == CaveAction.ActionType.EXIT).AsUnitObservable()
      .Merge(
      stream
        .EventsOfType<KitCatAction>()
        .Where(a => a.type == KitCatAction.ActionType.Exit).AsUnitObservable()
      )
      .Merge(
      stream
        .EventsOfType<TempleAction>()
        .Where(a => a.type == TempleAction.ActionType.Exit).AsUnitObservable()
      )
      .Subscribe(_ => {
        PlayEffect(SoundEffect.TransitScene);
      });

    stream
      .EventsOfType<PlayerAction>()
      .Where(e => e.type == PlayerAction.ActionType.SORT_EQUIP)
      .Subscribe(a => {
        PlayButtonSelect();
      });


      stream
        .EventsOfType<MewGameEvent>()
        .Where(e => e.type == MewGameEvent.EventType.RewardTaken)
      .Subscribe(e => {
        PlayChime(SoundEffect.QuestComplete);
      });    
  }

  public void PlayButtonSelect() {
    PlayEffect(SoundEffect.ButtonSelect);
  }

  /// <summary>
  /// Pass true for the positive-variant press sound.
  /// </summary>
  public void PlayButtonPress(bool pos = false) {
    if (pos) {
      PlayEffect(SoundEffect.ButtonPressPositive);
    } else {
      PlayEffect(SoundEffect.ButtonPress);
    }
  }

  /// <summary>
  /// Resulting level is slider times clip volume; a music slider of 0.5 on a clip with volume 0.8
  /// gives 0.4.
  /// </summary>
  public void UpdateVolume() {
    if (currentMusicHandle != null) {
      currentMusicHandle.source.volume = musicVolume.Value * currentMusicHandle.info.volume;
    }
    if (currentAmbienceHandle != null) {
      // Ambience follows the effects slider, matching how PlayAmbience sets it.
      currentAmbienceHandle.source.volume = effectsVolume.Value * currentAmbienceHandle.info.volume;
    }
  }

  public void PlayOverworldMusic() {
    // Random.Range(0, 2) returns 0 or 1 with equal odds, so each overworld track is picked half
    // the time.
    PlayMusic(UnityEngine.Random.Range(0, 2) == 1 ? SoundEffect.OverworldMusic : SoundEffect.OverworldMusic2);
  }

  public void LateReset() {
    // Stops every pooled source immediately with no fade, including those still fading.
    for (int i = 0, j = sources.Count; i < j; i++) {
      sources[i].Stop();
    }
  }
}
