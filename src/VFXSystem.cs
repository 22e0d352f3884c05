/*
 * Pools and plays sprite effects, collectibles, skill-cast effects, enemy tells and movement
 * trails. Awake builds one ObjectPool per configured prefab, keyed by prefab name, collectible
 * type, tell id or trail index. Each created object's SpriteRenderers, Animator or Collectible is
 * cached in dictionaries that all pools share, so the play methods never search components again.
 * Start subscribes to combat and scene events on the game stream and turns them into hit effects,
 * death bursts and collectible spawns. An animator-driven effect stays in use while its Animator
 * is enabled: ShowVFX enables it, fires the play trigger and disables it once the animation leaves
 * the "vfx" state. Awake must run before any play call, because it sets the pools, the state
 * hashes and the static instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using DG.Tweening;

public class VFXSystem : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the component that woke last wins; the SCENE_ACTIVATED handler in Start
    /// calls through it.
    /// </summary>
    public static VFXSystem current;

    /// <summary>
    /// The containers sit here. Pooled objects are parented without keeping world position and have
    /// their local position zeroed, so idle objects rest at this point until a play call moves
    /// them.
    /// </summary>
    private static Vector3 homePosition = new Vector3(-10000, -10000, 0);
    public List<GameObject> vfxPrefabs;
    /// <summary>
    /// Keyed by prefab name, so two prefabs with the same name make Dictionary.Add throw in Awake;
    /// an unknown name makes Play do nothing.
    /// </summary>
    private Dictionary<string, ObjectPool> vfxPools = new Dictionary<string, ObjectPool>();
    public List<GameObject> collectiblePrefabs;
    /// <summary>
    /// Keyed by the type read from each prefab's Collectible, so only one prefab per collectible
    /// type can be listed.
    /// </summary>
    private Dictionary<Collectible.Type, ObjectPool> collectiblePools = new Dictionary<Collectible.Type, ObjectPool>();
    public List<VFXInfo> skillCastVfxInfo;
    /// <summary>
    /// Keyed by prefab name, not by VFXInfo.id; PlaySkill's name argument and its lookup of
    /// followCaster both rely on that name.
    /// </summary>
    private Dictionary<string, ObjectPool> skillCastVfxPools = new Dictionary<string, ObjectPool>();
    public List<VFXInfo> enemyTellInfos;
    /// <summary>
    /// Unlike the skill-cast pools, tell pools are keyed by VFXInfo.id.
    /// </summary>
    private Dictionary<string, ObjectPool> enemyTellPools = new Dictionary<string, ObjectPool>();
    /// <summary>
    /// Parallel to collectibleTierSpawnCounts: GetCollectibleSpawnCount reads both lists with the
    /// same index, so the counts list needs at least as many entries as this one.
    /// </summary>
    public List<int> collectibleTierCaps;
    public List<int> collectibleTierSpawnCounts;
    
    [System.Serializable]
    public class VFXInfo
    {
        public string id;
        public GameObject prefab;
        public bool followCaster = false;
        public int initialSize = 0;
    };

    /// <summary>
    /// Played on every resolved attack; it has to match a name in vfxPrefabs, or Play silently does
    /// nothing.
    /// </summary>
    string basicAttackId = "Basic Attack";
    /// <summary>
    /// Either cattrap id sends PlaySkill down the TrapSkill path instead of the SkillEffect path.
    /// </summary>
    string cattrapSkillId = "cattrap";
    string cattrapEnemySkillId = "cattrap_enemy";

    /// <summary>
    /// Trail pools are keyed by casting the index in trailInfos to this enum, so trailInfos must
    /// list Dust first and WaterSplash second.
    /// </summary>
    public enum VFXTrail
    {
        Dust, WaterSplash
    }

    [SerializeField]
    private VFXInfo[] trailInfos;
    private Dictionary<VFXTrail, ObjectPool> trailPools = new Dictionary<VFXTrail, ObjectPool>();

    /// <summary>
    /// Shared by the generic, skill, collectible and trail pools, keyed by the pooled instance;
    /// tells are not added.
    /// </summary>
    private Dictionary<GameObject, SpriteRenderer[]> cachedRenderers = new Dictionary<GameObject, SpriteRenderer[]>();
    /// <summary>
    /// Holds the Animator of every object created by the generic, skill and trail pools; their
    /// IsActive callbacks and ShowVFX read it.
    /// </summary>
    private Dictionary<GameObject, Animator> cachedAnimators = new Dictionary<GameObject, Animator>();
    private Dictionary<GameObject, Collectible> cachedCollectible = new Dictionary<GameObject, Collectible>();
    private Vector3 v3zero = new Vector3(0f, 0f, 0f);

    /// <summary>
    /// The hashes are computed first because ShowVFX and FollowVFXTarget compare animator states
    /// against them. Game.instance.worldCamera must already exist when this runs.
    /// </summary>
    void Awake()
    {
        current = this;
        emptyStateHash = Animator.StringToHash("empty");
        vfxStateHash = Animator.StringToHash("vfx");
        vfxTriggerHash = Animator.StringToHash("play");
        stopHash = Animator.StringToHash("stop");

        // Takes the world camera's rotation, so generic effects and collectibles parented here
        // inherit it. Play's rotation is then applied as a local rotation on top of it.
        GameObject vfxContainer = new GameObject("VFX Container");
        vfxContainer.transform.SetParent(gameObject.transform, true);
        vfxContainer.transform.SetPositionAndRotation(homePosition, Game.instance.worldCamera.transform.rotation);
        for (int i = 0; i < vfxPrefabs.Count; i++)
        {
            GameObject prefab = vfxPrefabs[i];
            vfxPools.Add(
                prefab.name,
                ObjectPool.Create(
                    prefab,
                    new ObjectPool.Settings
                    {
                        initialSize = 16,
                        canGrow = true,
                        OnCreate = obj =>
                        {
                            // Passing true includes inactive children, so renderers that start
                            // hidden also get the VFX layer and sorting order.
                            var renderers = obj.GetComponentsInChildren<SpriteRenderer>(true);
                            Formula.UpdateRendererMaterial(ref renderers);
                            for (int j = 0; j < renderers.Length; j++)
                            {
                                renderers[j].sortingLayerName = SortingLayerNames.VFX;
                            }

                            obj.transform.SetParent(vfxContainer.transform, false);
                            // Each instance is added once, when created; the play methods look it
                            // up here instead of calling GetComponentsInChildren again.
                            cachedRenderers.Add(obj, renderers);

                            var anim = obj.GetComponentInChildren<Animator>();
                            // Disabled at creation so that IsActive reports a new object as free
                            // until ShowVFX turns the animator on.
                            anim.enabled = false;
                            cachedAnimators.Add(obj, anim);
                        },
                        IsActive = obj =>
                        {
                            Animator anim;
                            cachedAnimators.TryGetValue(obj, out anim);
                            // The animator's enabled flag is the only in-use marker for these
                            // effects; ShowVFX's final step clears it.
                            return anim.enabled;
                        },
                        OnReset = obj =>
                        {
                            // VFX also something within the object that holds the animator
                            // So as long as we reset that child object's position, we should be fine
                            obj.transform.localPosition = v3zero;
                        }

                    }
                )
            );
        }

        for (int i = 0; i < collectiblePrefabs.Count; i++)
        {
            GameObject prefab = collectiblePrefabs[i];
            // The pool key comes from the prefab's own Collectible component, not from the list
            // order.
            Collectible.Type collectibleType = prefab.GetComponent<Collectible>().type;
            collectiblePools.Add(
                collectibleType,
                ObjectPool.Create(
                    prefab,
                    new ObjectPool.Settings
                    {
                        initialSize = 5,
                        canGrow = true,
                        OnCreate = obj =>
                        {
                            obj.transform.SetParent(vfxContainer.transform, false);

                            // Set initial rendering properties
                            var renderers = obj.GetComponentsInChildren<SpriteRenderer>(true);
                            for (int j = 0; j < renderers.Length; j++)
                            {
                                renderers[j].sortingLayerName = SortingLayerNames.WorldAssets;
                            }

                            cachedRenderers.Add(obj, renderers);
                            var collectible = obj.GetComponent<Collectible>();
                            cachedCollectible.Add(obj, collectible);

                            // Collectibles by default do not have animation
                            if (collectible.animator != null) collectible.animator.enabled = false;
                        },
                        IsActive = obj =>
                        {
                            Collectible collectible;
                            cachedCollectible.TryGetValue(obj, out collectible);
                            // Collectibles report use through their own isActive flag instead of
                            // an animator.
                            return collectible.isActive;
                        },
                        OnReset = obj =>
                        {
                            Collectible collectible;
                            cachedCollectible.TryGetValue(obj, out collectible);
                            // Reset and return do the same work: clear the collectible's state and
                            // put it back at the container's origin.
                            collectible.Reset();
                            collectible.cachedTransform.localPosition = v3zero;
                        },
                        OnReturn = obj =>
                        {
                            Collectible collectible;
                            cachedCollectible.TryGetValue(obj, out collectible);
                            collectible.Reset();
                            collectible.cachedTransform.localPosition = v3zero;
                        }
                    }
                )
            );
        }

        // Position is set before parenting with world position kept, so this container has no
        // rotation; skill casts and tells face the screen regardless of the camera.
        GameObject noRotateVfxContainer = new GameObject("VFX Container (No Rotation)");
        noRotateVfxContainer.transform.position = homePosition;
        noRotateVfxContainer.transform.SetParent(gameObject.transform, true);
        for (int i = 0; i < skillCastVfxInfo.Count; i++)
        {
            var vfxInfo = skillCastVfxInfo[i];
            skillCastVfxPools.Add(
                vfxInfo.prefab.name,
                ObjectPool.Create(
                    vfxInfo.prefab,
                    new ObjectPool.Settings
                    {
                        initialSize = vfxInfo.initialSize,
                        canGrow = true,
                        OnCreate = obj =>
                        {
                            var renderers = obj.GetComponentsInChildren<SpriteRenderer>(true);
                            Formula.UpdateRendererMaterial(ref renderers);
                            for (int j = 0; j < renderers.Length; j++)
                            {
                                var r = renderers[j];
                                // Sprites authored on the Roads layer move onto WorldAssets with
                                // the SkillRange order. Everything else goes to the VFX layer
                                // above characters.
                                if (r.sortingLayerName == SortingLayerNames.Roads)
                                {
                                    // Put skills that are supposed to go under characters below characters
                                    // but above roads
                                    r.sortingLayerName = SortingLayerNames.WorldAssets;
                                    r.sortingOrder = SortingLayerOrder.SkillRange;
                                } else
                                {
                                    r.sortingLayerName = SortingLayerNames.VFX;
                                }
                                
                            }

                            // Uses the no-rotation container, unlike the generic pools, so skill
                            // casts are not tilted by the camera rotation.
                            obj.transform.SetParent(noRotateVfxContainer.transform, false);
                            cachedRenderers.Add(obj, renderers);

                            var anim = obj.GetComponentInChildren<Animator>();
                            anim.enabled = false;
                            cachedAnimators.Add(obj, anim);
                        },
                        IsActive = obj =>
                        {
                            Animator anim;
                            cachedAnimators.TryGetValue(obj, out anim);
                            return anim.enabled;
                        },
                        OnReset = obj =>
                        {
                            // VFX also something within the object that holds the animator
                            // So as long as we reset that child object's position, we should be fine
                            obj.transform.localPosition = v3zero;
                        }

                    }
                )
            );
        }

        // Tells mark use by their GameObject's active state instead of an animator, so hiding the
        // object is enough to free it.
        foreach (var info in enemyTellInfos)
        {
            enemyTellPools.Add(
                info.id,
                ObjectPool.Create(
                    info.prefab,
                    new ObjectPool.Settings {
                        initialSize = info.initialSize,
                        canGrow = true,
                        OnCreate = obj =>
                        {
                            obj.transform.SetParent(noRotateVfxContainer.transform, false);
                            // Hidden from creation so that IsActive, which reads
                            // activeInHierarchy, reports a new tell as free.
                            obj.SetActive(false);
                        },
                        IsActive = obj => obj.activeInHierarchy,
                        OnReset = obj => {
                            obj.SetActive(false);
                        }
                    }
                )
            );
        }

        // Not parented to this object and kept across scene loads, so trails survive a scene
        // change; it takes no camera rotation.
        GameObject trailContainer = new GameObject("VFX Trails");
        trailContainer.transform.position = homePosition;
        DontDestroyOnLoad(trailContainer);

        for (int i = 0; i < trailInfos.Length; i++)
        {
            var info = trailInfos[i];
            trailPools.Add(
                (VFXTrail)i,
                ObjectPool.Create(
                    info.prefab,
                    new ObjectPool.Settings
                    {
                        initialSize = info.initialSize,
                        canGrow = true,
                        OnCreate = obj =>
                        {
                            var renderers = obj.GetComponentsInChildren<SpriteRenderer>(true);
                            Formula.UpdateRendererMaterial(ref renderers);
                            for (int j = 0; j < renderers.Length; j++)
                            {
                                renderers[j].sortingLayerName = SortingLayerNames.WorldAssets;
                            }

                            obj.transform.SetParent(trailContainer.transform, false);
                            cachedRenderers.Add(obj, renderers);

                            var anim = obj.GetComponentInChildren<Animator>();
                            anim.enabled = false;
                            cachedAnimators.Add(obj, anim);
                        },
                        IsActive = obj =>
                        {
                            Animator anim;
                            cachedAnimators.TryGetValue(obj, out anim);
                            return anim.enabled;
                        },
                        OnReset = obj =>
                        {
                        }

                    }
                )
            );

        }
    }

    void Start()
    {
        GameStream stream = Game.gameStream;
        stream
            .EventsOfType<CombatEvent>()
            .Where(e => e.type == CombatEvent.EventType.RESOLVE_ATTACK)
            .Subscribe(e =>
            {
                // The int overload of Random.Range excludes its upper bound, giving a whole-degree
                // spin from 0 to 359. The effect is sorted by the target's y, so it layers with
                // that target.
                var rotation = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));
                Play(basicAttackId, e.target.GetHitbox().transform.position, rotation, false, Formula.GetSortingOrder(e.target.GetPosition().y));
            });
        stream
            .EventsOfType<CombatEvent>()
            .Where(e => e.type == CombatEvent.EventType.RESOLVE_SKILL)
            .Subscribe(e =>
            {
                for (int i = 0; i < e.targets.Count; i++)
                {
                    // A skill without a hit effect id shows nothing on any target.
                    if (!string.IsNullOrEmpty(e.skill.data.hitVfxId))
                    {
                        ICombatEntity target = e.targets[i];
                        // Turns the effect's +x axis to point from the caster toward the target; a
                        // target straight above the caster gives a 90-degree turn about z.
                        Quaternion rotation = Quaternion.FromToRotation(Vector3.right, target.GetPosition() - e.source.GetPosition());
                        Play(e.skill.data.hitVfxId, target.GetHitbox().transform.position, rotation, false, Formula.GetSortingOrder(target.GetPosition().y));
                    }
                }

            });
        stream
            .EventsOfType<CombatEvent>()
            .Where(e => e.type == CombatEvent.EventType.END)
            .Subscribe(ce =>
            {
                // Unity's bool conversion checks for both null and a destroyed object, and a loser
                // that is not an Enemy is skipped.
                Enemy e = ce.loser as Enemy;
                if (e)
                {
                    // Dragons get many delayed bursts, cats get none, and other enemies get one
                    // effect and sound. With a fadeDuration of 1.5 the loop runs 15 times, and
                    // each burst fires at a random delay between 0 and 1.5 seconds.
                    if (StringUtils.StartsWith(e.staticData.enemyPrefab.name, EnemyType.Dragon))
                    {
                        bool isNonBoss = StringUtils.StartsWith(e.staticData.enemyId, EnemyType.NonBossDragonId);
                        float fadeDuration = isNonBoss ? Game.instance.staticGameData.values.visuals.nonBossDyingFadeDuration : Game.instance.staticGameData.values.visuals.bossDyingFadeDuration;
                        for (int i = 0; i < 10 * fadeDuration; i++)
                        {
                            // The hitbox position is read when the burst is scheduled, not when it
                            // fires, then jittered by up to 1 unit in x and 0.75 units in y.
                            Vector3 pos = ce.loser.GetHitbox().transform.position;
                            pos.x += UnityEngine.Random.value * 2 - 1;
                            pos.y += UnityEngine.Random.value * 1.5f - 0.75f;
                            Observable
                                .Timer(TimeSpan.FromSeconds(UnityEngine.Random.value * fadeDuration))
                                .Subscribe(_ =>
                                {
                                    Game.instance.audioManager.PlayEffect(SoundEffect.DragonDeath);
                                    // A little bit of randomness so they don't all get covered up by the other ones
                                    Play(VisualEffect.Dying, pos, false, Formula.GetSortingOrder(pos.y)+1);
                                    stream.Publish(
                                        new GBCameraEvent
                                        {
                                            type = GBCameraEvent.EventType.Shake,
                                            info = new GBCameraEvent.EventInfo
                                            {
                                                strength = "light"
                                            }
                                        }
                                    );
                                });
                        }
                    }
                    else if (!StringUtils.StartsWith(e.staticData.enemyPrefab.name, EnemyType.Cat))
                    {
                        Game.instance.audioManager.PlayEffect(SoundEffect.EnemyDeath);
                        Play(VisualEffect.Dying, ce.loser.GetHitbox().transform.position, false, Formula.GetSortingOrder(ce.loser.GetPosition().y));
                    }
                }
            });

        stream
            .EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.SCENE_DEACTIVATED)
            .Subscribe(e =>
            {
                // When a scene goes away, every collectible pool is reset, which clears any
                // collectibles left behind.
                foreach (ObjectPool p in collectiblePools.Values)
                {
                    p.Reset();
                }
            });

        stream
            .EventsOfType<SystemEvent>()
            .Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
            .Subscribe(e =>
            {
                // Only triggers that have not been collected yet spawn, so picked-up collectibles
                // stay gone when the scene comes back.
                for (int i = 0; i < e.info.collectibleTriggers.Length; i++)
                {
                    var collectibleTrigger = e.info.collectibleTriggers[i];
                    if (!collectibleTrigger.isCollected)
                    {
                        VFXSystem.current.PlayCollectible(collectibleTrigger);
                    }
                }
            })
            .AddTo(this);
    }

    /// <summary>
    /// An unknown name or an exhausted pool leaves nothing on screen. The rotation is local to the
    /// camera-rotated container, and the renderers get sortingOrder + 1, so passing 4 draws at 5.
    /// </summary>
    public void Play(string name, Vector3 position, Quaternion rotation, bool flipped, int sortingOrder)
    {
        ObjectPool p;
        vfxPools.TryGetValue(name, out p);
        if (p != null)
        {
            var vfx = p.Get();
            if (vfx == null)
            {
                return;
            }

            // Rotation and flip are applied before the position; flipping only touches the x
            // scale, so the order does not change the result.
            vfx.transform.localRotation = rotation;
            if (flipped)
            {
                Flip(vfx);
            }
            else
            {
                Unflip(vfx);
            }

            vfx.transform.position = position;
            
            SpriteRenderer[] srs;
            if (cachedRenderers.TryGetValue(vfx, out srs)) {
                for (int i = 0; i < srs.Length; i++) {
                    srs[i].sortingOrder = sortingOrder+1;
                }
            }

            // The coroutine keeps the object in use while its animation runs, then frees it by
            // disabling the animator.
            StartCoroutine(ShowVFX(vfx));
        }
    }

    /// <summary>
    /// With the default sortingOrder of 1, the renderers end up at order 2.
    /// </summary>
    public void Play(string name, Vector3 position, bool flipped = false, int sortingOrder = 1)
    {
        Play(name, position, Quaternion.identity, flipped, sortingOrder);
    }

    /// <summary>
    /// Places a scene collectible straight at its spawner at half scale and adds it to the world
    /// grid at once. Unlike the dropped-loot overload, it has no delay, no tween and no collider
    /// toggle.
    /// </summary>
    public void PlayCollectible(CollectibleSpawner spawner)
    {
        ObjectPool p;
        if (collectiblePools.TryGetValue(spawner.type, out p))
        {
            var collectibleObj = p.Get();
            if (collectibleObj == null)
            {
                return;
            }

            Collectible collectible;
            if (cachedCollectible.TryGetValue(collectibleObj, out collectible))
            {
                collectible.transform.position = spawner.transform.position;
                collectible.transform.localScale = new Vector3(0.5f, 0.5f, 1);
                collectible.spawner = spawner;

                // Only gold types are scaled, and only while the LevelOne modifier is on.
                // Mathf.RoundToInt rounds halves to even: a value of 10 with a multiplier of 1.25
                // gives 12.5, which becomes 12.
                float multiplier = 1f;
                if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.LevelOne))
                {
                    if (spawner.type == Collectible.Type.GOLD || spawner.type == Collectible.Type.INVISIBLE_GOLD)
                    {
                        multiplier = Game.instance.staticGameData.values.mewGameConfig.goldMultiplier;
                    }
                }

                collectible.value = Mathf.RoundToInt(spawner.value * multiplier);
                collectible.Show();

                SpriteRenderer[] srs;
                if (cachedRenderers.TryGetValue(collectibleObj, out srs))
                {
                    for (int i = 0; i < srs.Length; i++)
                    {
                        // Sorted after the position is set, so the order follows the spawner's y.
                        srs[i].sortingOrder = Formula.GetSortingOrder(collectibleObj.transform.position.y);
                    }
                }

                Game.instance.gameData.world.grid.AddElement(collectible);
            }
        }
    }

    /// <summary>
    /// Drops loot with a pop-out motion. The value is set and Show runs at once. After a random
    /// delay of up to 0.3 seconds the collectible moves to the position, grows from nothing to half
    /// scale and slides out by a random offset. Only then does it become collidable and join the
    /// grid.
    /// </summary>
    public void PlayCollectible(Collectible.Type type, Vector3 position, int value, bool randomize = true)
    {
        ObjectPool p;
        if (collectiblePools.TryGetValue(type, out p))
        {
            var collectibleObj = p.Get();
            if (collectibleObj == null)
            {
                return;
            }
            Collectible collectible;
            if (cachedCollectible.TryGetValue(collectibleObj, out collectible))
            {
                float multiplier = 1f;
                if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.LevelOne))
                {
                    if (type == Collectible.Type.GOLD || type == Collectible.Type.INVISIBLE_GOLD)
                    {
                        multiplier = Game.instance.staticGameData.values.mewGameConfig.goldMultiplier;
                    }
                }

                collectible.value = Mathf.RoundToInt(value * multiplier);
                collectible.Show();
                // The collider stays off until the slide finishes, so the loot cannot be picked up
                // mid-flight.
                collectible.cachedCollider.enabled = false;

                Observable
                    .Timer(TimeSpan.FromSeconds(UnityEngine.Random.value * 0.3f))
                    .Subscribe(_ =>
                    {
                        collectible.cachedTransform.position = position;
                        // When randomize is false the offset is zero. Otherwise z is dropped from
                        // a point inside a sphere of radius 0.5, so the slide is at most 0.5 units
                        // in the plane.
                        Vector3 dist = randomize ? UnityEngine.Random.insideUnitSphere * 0.5f : v3zero;
                        dist.z = 0;
                        // Kills any tween still running on a reused transform, so an older move
                        // cannot add to this one through the blendable move.
                        collectible.cachedTransform.DOKill();
                        const float moveDuration = 0.3f;
                        collectible.cachedTransform
                            .DOBlendableMoveBy(dist, moveDuration)
                            .SetEase(Ease.OutExpo)
                            .OnUpdate(() =>
                            {
                                // The sorting order is recomputed every tween step, so the
                                // collectible layers correctly with characters as its y changes.
                                float y = collectible.cachedTransform.position.y;
                                for (int i = 0; i < collectible.cachedRenderers.Length; i++)
                                {
                                    collectible.cachedRenderers[i].sortingOrder = Formula.GetSortingOrder(y);
                                }
                            })
                            .OnComplete(() => {
                                collectible.cachedCollider.enabled = true;
                                Game.instance.gameData.world.grid.AddElement(collectible);
                            });
                        // Growing from zero to 0.5 takes half the move time, 0.15 seconds, so the
                        // pop finishes before the slide.
                        collectible.cachedTransform.localScale = v3zero;
                        collectible.cachedTransform
                            .DOScale(0.5f, moveDuration * 0.5f);
                    });

            }
        }
    }

    /// <summary>
    /// Waits for the animator to initialize before setting the trigger, then waits until the end of
    /// the frame so the switch into the vfx state can happen. It spins each frame while that state
    /// plays, then disables the animator, which frees the object. If the state is not vfx after
    /// that frame, the effect is released at once.
    /// </summary>
    IEnumerator ShowVFX(GameObject vfx)
    {
        Animator animator;
        cachedAnimators.TryGetValue(vfx, out animator);
        animator.enabled = true;
        yield return new WaitUntil(() => animator.isInitialized);
        animator.SetTrigger(vfxTriggerHash);
        yield return new WaitForEndOfFrame();
        while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == vfxStateHash)
        {
            yield return null;
        }
        animator.enabled = false;
    }

    /// <summary>
    /// Filled in Awake from the animator state and trigger names; the coroutines compare against
    /// them.
    /// </summary>
    int vfxTriggerHash;
    int vfxStateHash;
    int stopHash;
    int emptyStateHash;

    //
    // Skill VFX
    public void PlaySkill(string name, ICombatEntity source, Skill skill, bool flipped = false)
    {
        // Positions a skill-cast effect on the caster, starts its animation and arms a one-shot
        // handler. When the effect's own animation event arrives, the handler applies the skill
        // through TrapSkill or SkillEffect.
        ObjectPool p;
        skillCastVfxPools.TryGetValue(name, out p);
        if (p != null)
        {
            var vfx = p.Get();
            if (vfx == null)
            {
                return;
            }

            // The flipped argument is replaced by the player's world-map facing: a negative x
            // flips the effect.
            flipped = Game.instance.gameData.player.worldmap.facing.Value.x < 0;
            if (flipped)
            {
                Flip(vfx);
            } else {
                Unflip(vfx);
            }
            vfx.transform.position = source.GetPosition();

            StartCoroutine(ShowVFX(vfx));

            // Found by prefab name, the same key the pool uses, and the first match wins.
            VFXInfo info = skillCastVfxInfo.Find(i => i.prefab.name == name);
            if (info.followCaster)
            {
                StartCoroutine(FollowVFXTarget(vfx, source));
            }

            if (skill.data.skillId == cattrapSkillId || skill.data.skillId == cattrapEnemySkillId)
            {
                TrapSkill trapSkill = vfx.GetComponent<TrapSkill>();
                trapSkill.StartTrap();

                // Take(1) together with the sender check means only this effect instance's first
                // trap activation calls TrapSkill.Activate, and the subscription then ends.
                Game.gameStream
                    .EventsOfType<CombatAnimationEvent>()
                    .Where(cae => cae.type == CombatAnimationEvent.EventType.TRAP_SKILL_ACTIVATED)
                    .Where(cae => cae.sender == vfx)
                    .Take(1)
                    .Subscribe(cae =>
                    {
                        TrapSkill ts = cae.sender.GetComponent<TrapSkill>();
                        ts.Activate(source, skill);
                    });
            } else {
                // The sender filter is what keeps one cast's hit handler from firing on another
                // instance of the same effect.
                Game.gameStream
                    .EventsOfType<CombatAnimationEvent>()
                    .Where(cae => cae.type == CombatAnimationEvent.EventType.SKILL_CAST_HIT)
                    .Where(cae => cae.sender == vfx)
                    .Take(1)
                    .Subscribe(cae =>
                    {
                        SkillEffect ss = cae.sender.GetComponent<SkillEffect>();
                        ss.Activate(source, skill);
                    });
                }
            
        }
    }

    /// <summary>
    /// Keeps a follow-the-caster effect on its source every frame while the vfx animation plays.
    /// The first wait lets the play trigger from ShowVFX take effect before the state check;
    /// otherwise following could stop at once.
    /// </summary>
    public IEnumerator FollowVFXTarget(GameObject vfx, ICombatEntity source)
    {
        yield return new WaitForEndOfFrame();
        Animator animator;
        cachedAnimators.TryGetValue(vfx, out animator);
        SpriteRenderer[] srs;
        cachedRenderers.TryGetValue(vfx, out srs);
        Enemy enemy = source as Enemy;
        // This code is a little bit convoluted right now because we're peeling the stuff out for the enemy
        // And we want to make the dying animation still counts
        if (enemy != null)
        {
            // For enemies, following stops when the enemy is inactive, dead, or the animation
            // ends. The completion step recentres the effect and forces the animator into the
            // empty state, which also ends ShowVFX's loop and frees the effect.
            Observable
                .EveryUpdate()
                .TakeWhile(e => enemy.isActive)
                .TakeWhile(e => enemy.data.combat.currentHealth.Value > 0)
                .TakeWhile(e => animator.GetCurrentAnimatorStateInfo(0).shortNameHash == vfxStateHash)
                .Subscribe(
                    e => {
                        vfx.transform.position = source.GetPosition();
                        for (int i = 0; i < srs.Length; i++)
                        {
                            SpriteRenderer sr = srs[i];
                            // Renderers with a negative order keep it, so an order of -5 stays -5.
                            // The rest track the follower's y plus one.
                            sr.sortingOrder = sr.sortingOrder < 0 ? sr.sortingOrder : (Formula.GetSortingOrder(vfx.transform.position.y) + 1);
                        }
                    },
                    () => {
                        vfx.transform.localPosition = v3zero;
                        animator.Play(emptyStateHash, -1, 0f);
                    }
                );
        } else
        {
            // Non-enemy sources are followed until the animation leaves the vfx state, with no
            // recentring afterwards.
            Observable
                .EveryUpdate()
                .TakeWhile(_ => animator.GetCurrentAnimatorStateInfo(0).shortNameHash == vfxStateHash)
                .Subscribe(
                    e => {
                        vfx.transform.position = source.GetPosition();
                        for (int i = 0; i < srs.Length; i++)
                        {
                            SpriteRenderer sr = srs[i];
                            sr.sortingOrder = sr.sortingOrder < 0 ? sr.sortingOrder : (Formula.GetSortingOrder(vfx.transform.position.y) + 1);
                        }
                    }
                );
        }
         
    }

    /// <summary>
    /// Returns null for an unknown id or an exhausted pool. A tell stays visible until the caller
    /// hands it to ReturnTell.
    /// </summary>
    public EnemyTell PlayTell(string id, Vector3 position)
    {
        ObjectPool p;
        enemyTellPools.TryGetValue(id, out p);
        if (p != null)
        {
            var tell = p.Get();
            if (tell == null)
            {
                return null;
            }
            tell.transform.position = position;
            tell.SetActive(true);

            return tell.GetComponent<EnemyTell>();
        }
        return null;
    }

    /// <summary>
    /// Deactivating is what frees the tell, since its pool's IsActive reads activeInHierarchy.
    /// Progress and scale are reset so the next use starts fresh.
    /// </summary>
    public void ReturnTell(EnemyTell tell)
    {
        tell.gameObject.SetActive(false);
        tell.progress.Value = 0;
        tell.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Routes the collectible back to the pool for its type; a type with no pool only logs an
    /// error.
    /// </summary>
    public void ReturnCollectible(Collectible collectible)
    {
        ObjectPool p;
        if (collectiblePools.TryGetValue(collectible.type, out p))
        {
            p.Return(collectible.gameObject);
        } else
        {
            Debug.LogError("pool not found");
        }
   }

    /// <summary>
    /// Looks the prefab up by index, then plays by its name through the same pool key; an index
    /// outside vfxPrefabs throws.
    /// </summary>
    public void Play(int index, Vector3 position, bool flipped = false)
    {
        Play(vfxPrefabs[index].name, position, flipped);
    }

    /// <summary>
    /// Negates x only when it is positive, so repeated calls are idempotent: 2 becomes -2, and -2
    /// stays -2.
    /// </summary>
    public void Flip(GameObject vfx)
    {
        Vector3 scale = vfx.transform.localScale;
        scale.x = scale.x > 0 ? scale.x * -1 : scale.x;
        vfx.transform.localScale = scale;
    }

    /// <summary>
    /// Mirror of Flip: a negative x becomes positive, and a positive x is left alone.
    /// </summary>
    public void Unflip(GameObject vfx)
    {
        Vector3 scale = vfx.transform.localScale;
        scale.x = scale.x < 0 ? scale.x * -1 : scale.x;
        vfx.transform.localScale = scale;
    }

    /// <summary>
    /// Walks the tiers in order and takes the count of the first tier whose cap exceeds number;
    /// past the last cap it keeps the last count. With caps [10, 50] and counts [1, 3], 5 gives 1,
    /// 20 gives 3 and 100 gives 3. Empty lists give 0.
    /// </summary>
    public int GetCollectibleSpawnCount(int number)
    {
        int result = 0;
        for (int i = 0; i < collectibleTierCaps.Count; i++)
        {
            result = collectibleTierSpawnCounts[i];
            if (number < collectibleTierCaps[i])
            {
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Types without a case log an error and return an empty string.
    /// </summary>
    public string TypeToString(Collectible.Type type)
    {
        switch (type)
        {
            case Collectible.Type.EXP: return "ExpOrbCollectible";
            case Collectible.Type.GOLD: return "GoldCoinCollectible";
            case Collectible.Type.INVISIBLE_GOLD: return "InvisibleGoldCoinCollectible";
        }
        Debug.LogError("VFXSystem::TypeToString - type not found");
        return string.Empty;
    }

    /// <summary>
    /// Places a trail at the entity's position, sorts it by that y and runs it through ShowVFX like
    /// any other animator-driven effect.
    /// </summary>
    public void PlayTrail(VFXTrail id, ICombatEntity entity)
    {
        ObjectPool p;
        if (trailPools.TryGetValue(id, out p))
        {
            var trail = p.Get();
            Vector3 pos = entity.GetPosition();
            trail.transform.position = pos;

            SpriteRenderer[] srs;
            if (cachedRenderers.TryGetValue(trail, out srs))
            {
                for (int i = 0; i < srs.Length; i++)
                {
                    srs[i].sortingOrder = Formula.GetSortingOrder(pos.y);
                }
            }

            StartCoroutine(ShowVFX(trail));
        }
    }
}
