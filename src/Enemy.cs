/*
 * Drives one enemy on the world map. Init builds its combat, world-map and AI data, and SetData
 * scales stats to a level. Reactive subscriptions keep animator parameters, sprite sorting, facing
 * and grid position in step with that data. An outside caller ticks UpdateEnemy and
 * FixedUpdateEnemy, MoveTowards sets the walk target, and knockback tweens interrupt movement.
 * Combat runs through the shared game stream: animation callbacks publish ATTACK events,
 * ATTACK_RESOLVED events aimed at this enemy cause knockback, and an END event where it lost
 * starts a death fade that ends in a DIED event. Cleanup returns everything to an idle, level-1
 * state.
 */
using UnityEngine;
using DG.Tweening.Core;
using UniRx;
using DG.Tweening;
using System;

public class Enemy : MonoBehaviour, ICombatEntity, ICombatAnimationHandler, IWorldGridCellElement
{
    /// <summary>
    /// Built from bodySprites in Awake and reset in Cleanup.
    /// </summary>
    public BodyTint bodyTint { get; private set; }

    public GameObject enemyContainer;

    /// <summary>
    /// Replaced with a fresh instance by Init; Start reads data.worldmap and data.ai, so Init must
    /// run before Start.
    /// </summary>
    public EnemyData data;
    [HideInInspector] public StaticEnemyData staticData;
    [SerializeField] Animator animator;

    /// <summary>
    /// Animator parameter hashes, computed once in Awake so per-frame calls avoid string lookups.
    /// </summary>
    int idleHash, isRunningHash, isFacingBackHash, attackHash, dieHash, stopAttackHash, attackSpeedMultiplierHash, moveSpeedMultiplierHash;
    /// <summary>
    /// Every SpriteRenderer under enemyContainer, including inactive ones; this is the set that is
    /// sorted by depth and faded.
    /// </summary>
    SpriteRenderer[] renderers;

    [SerializeField] SpriteRenderer[] bodySprites;
    /// <summary>
    /// Every SpriteRenderer on the whole object, markers included; Cleanup uses it to kill tweens
    /// and reset colours.
    /// </summary>
    SpriteRenderer[] allSprites;

    /// <summary>
    /// Set true by OnAttackAnimationStart and false by OnAttackAnimationEnd or a pause
    /// interruption; while true, movement, pushback and new attack triggers are ignored.
    /// </summary>
    public bool isAttacking { get; private set; }
    /// <summary>
    /// Holds FadeTo completion timers so Cleanup can cancel them.
    /// </summary>
    CompositeDisposable sub = new CompositeDisposable();

    /// <summary>
    /// Pushback cooldown gate: cleared by Pushback and set again by UpdateEnemy once
    /// pushbackTimeElapsed runs out.
    /// </summary>
    bool canBePushedBack = true;
    /// <summary>
    /// True while a pushback tween is moving the rigidbody; FixedUpdateEnemy skips its own movement
    /// until the tween completes.
    /// </summary>
    bool isPushedBack = false;

    float pushbackTimeElapsed;
    GameValues.EnemyOnHitPushback pushbackValues;
    Vector2 pushback;

    public bool isQuestObjective { get; private set; }

    public Rigidbody2D rb;
    /// <summary>
    /// Destination of the current walk, used by FixedUpdateEnemy and compared against in
    /// UpdateEnemy.
    /// </summary>
    Vector3 moveTarget;

    public Collider2D attackRange { get; private set; }
    public Collider2D hitBox { get; private set; }
    public Collider2D sensor { get; private set; }
    public EnemySpawner spawner;

    [SerializeField] GameObject attackRangeObj;
    [SerializeField] GameObject hitBoxObj;
    [SerializeField] GameObject sensorObj;
    Collider clickBox;
    Transform cachedTransform;

    void Awake()
    {
        cachedTransform = transform;

        idleHash = Animator.StringToHash("Idle");
        // The "Direction" float parameter is written as 1 when facing away from the camera and 0
        // otherwise.
        isFacingBackHash = Animator.StringToHash("Direction");
        isRunningHash = Animator.StringToHash("IsRunning");
        attackHash = Animator.StringToHash("Attack");
        dieHash = Animator.StringToHash("Die");
        stopAttackHash = Animator.StringToHash("StopAttack");
        attackSpeedMultiplierHash = Animator.StringToHash("AttackSpeedMultiplier");
        moveSpeedMultiplierHash = Animator.StringToHash("MoveSpeedMultiplier");

        attackRange = attackRangeObj.GetComponent<Collider2D>();
        hitBox = hitBoxObj.GetComponent<Collider2D>();
        sensor = sensorObj.GetComponent<Collider2D>();

        clickBox = GetComponentInChildren<Collider>();

        // Force, duration and cooldown interval shared by all pushbacks.
        pushbackValues = Game.instance.staticGameData.values.visuals.enemyOnHitPushback;

        // The true argument includes inactive children, so sprites enabled later still get the
        // same sorting layer.
        renderers = enemyContainer.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerName = SortingLayerNames.WorldAssets;
            renderers[i].sortingOrder = 0;
        }

        targetingCircleSprite = targetingCircle.GetComponent<SpriteRenderer>();
        targetingCircleSprite.sprite = SpriteLoader.Get("Sprites/foreground", contentName:"UI_redtarget");
        targetingCircleTransform = targetingCircle.transform;
        cachedMarkerSpriteScale = targetingCircleTransform.localScale;
        // Peak scale the targeting circle pops to in SetTargeted.
        desiredMarkerSpriteScale = cachedMarkerSpriteScale * Game.instance.staticGameData.values.visuals.moveMarkerScaleTo;
        // The circle starts transparent and inactive; SetTargeted makes it visible again.
        targetingCircleSprite.SetAlpha(0);
        targetingCircle.SetActive(false);

        questArrowSprite = questMarkerObj.GetComponent<SpriteRenderer>();
        // Baseline for the quest arrow pulse, restored before each new pulse so the tweens don't
        // stack.
        cachedArrowSpriteScale = questArrowSprite.transform.localScale;

        // NeverSleep keeps the rigidbody responsive to MovePosition calls even after it has been
        // still for a while.
        rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        bodyTint = new BodyTint(ref bodySprites);
        allSprites = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
        Formula.UpdateRendererMaterial(ref allSprites);
    }

    void Start()
    {
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

        var stream = Game.gameStream;
        var combatEventStream = stream.EventsOfType<CombatEvent>();

        // Runs on every change of the pause flag, whether pausing or resuming. If an attack is in
        // progress and the system menu is not open, the attack is cancelled: triggers are cleared,
        // the animator jumps to Idle, the tell is released and the attack timer restarts.
        Game.instance.gameData.system.IsPaused.Subscribe((v) => {
            if (!Game.instance.gameData.system.IsSystemMenuOpened && isAttacking)
            {
                animator.ResetTrigger(dieHash);
                animator.ResetTrigger(attackHash);
                animator.ResetTrigger(stopAttackHash);
                animator.Play(idleHash, -1, 0);

                if (tell != null)
                {
                    VFXSystem.current.ReturnTell(tell);
                    tell = null;
                }

                data.ai.attackTimeElapsed = 0;
                isAttacking = false;
            }
        });

        var monsterDyingFadeDuraton = Game.instance.staticGameData.values.visuals.monsterDyingFadeDuration;
        var bossDyingFadeDuration = Game.instance.staticGameData.values.visuals.bossDyingFadeDuration;
        var nonBossDragonDyingFadeDuration = Game.instance.staticGameData.values.visuals.nonBossDyingFadeDuration;

        // Death handling. Only the END event whose loser is this enemy matters; other enemies'
        // deaths arrive on the same stream.
        combatEventStream.Where(e => { return e.type == CombatEvent.EventType.END; })
        .Subscribe(e =>
        {
            var enemy = e.loser as Enemy;
            if (enemy && enemy == this)
            {
                // DIE goes out at once, and DIED only after the fade delay, so listeners can tell
                // the start of the death from its end.
                stream.Publish(new EnemyEvent{type = EnemyEvent.EventType.DIE, enemy = this});

                // Turning off the hitbox stops further hits from landing during the death
                // animation.
                enemy.hitBox.enabled = false;

                animator.SetTrigger(dieHash);
                
                if (tell != null)
                {
                    VFXSystem.current.ReturnTell(tell);
                    tell = null;
                }

                {
                    // Enemies whose prefab name starts with the cat prefix skip this branch;
                    // OnDeathAnimationEnd handles their fade and DIED event instead.
                    if (StringUtils.StartsWith(enemy.staticData.enemyPrefab.name, EnemyType.Cat) == false)
                    {
                        var isDragon = StringUtils.StartsWith(enemy.staticData.enemyPrefab.name, EnemyType.Dragon);
                        var isNonBossDragon = StringUtils.StartsWith(enemy.staticData.enemyId, EnemyType.NonBossDragonId);
                        // Enemies that are neither dragons nor cats get no renderer fade here,
                        // only the DIED event after the monster fade duration.
                        var fadeTime = monsterDyingFadeDuraton;
                        if (isDragon)
                        {
                            if (isNonBossDragon)
                            {
                                fadeTime = nonBossDragonDyingFadeDuration;
                                // A non-boss dragon waits half its duration, then fades over the
                                // other half. With a duration of 2 s, the fade starts at 1 s and
                                // ends at 2 s, together with DIED.
                                Observable.Timer(TimeSpan.FromSeconds(fadeTime * 0.5f)).
                                SubscribeWithState(renderers, (f, srs) =>
                                {
                                    for (int i = 0; i < srs.Length; i++)
                                    {
                                        // Stops any running fade, such as one from Show or FadeTo,
                                        // so it can't fight the death fade.
                                        srs[i].DOKill();
                                        srs[i].DOFade(0, fadeTime * 0.5f).SetEase(Ease.OutExpo);                                                                                
                                    }
                                });
                            }
                            else
                            {
                                fadeTime = bossDyingFadeDuration;
                                // A boss dragon holds full opacity for 85% of the duration and
                                // fades over the last 15%. With 2 s, the fade runs from 1.7 s to 2
                                // s.
                                Observable.Timer(TimeSpan.FromSeconds(fadeTime * 0.85f)).
                                SubscribeWithState(renderers, (f, srs) =>
                                {
                                    for (int i = 0; i < srs.Length; i++)
                                    {
                                        srs[i].DOKill();
                                        srs[i].DOFade(0, fadeTime * 0.15f).SetEase(Ease.OutExpo);                                                                                
                                    }
                                });
                            }                    
                        }

                        // DIED is published when the full fade time has elapsed, lining up with
                        // the end of the fades above.
                        Observable.Timer(TimeSpan.FromSeconds(fadeTime)).
                        Subscribe((_) => {
                            Game.gameStream.Publish(new EnemyEvent{type = EnemyEvent.EventType.DIED, enemy = this});
                        });
                    }
                }
            }
        }).AddTo(this);

        isAttacking = false;
        combatEventStream.Where(e => { return e.type == CombatEvent.EventType.ATTACK_RESOLVED; })
        .Subscribe(e =>
        {
            var enemy = e.target as Enemy;
            if (enemy && enemy == this)
            {
                // The knockback direction points from the attacker to this enemy, normalized, so
                // the push moves the enemy away from the source.
                Knockback((data.worldmap.position.Value - e.source.GetPosition()).normalized);
            }
        }).AddTo(this);

        // Keeps the IsRunning animator bool in step with the movement flag set by MoveTowards and
        // cleared by UpdateEnemy or OnDeactivate.
        data.worldmap.isMoving.Subscribe((v) => {
            animator.SetBool(isRunningHash, v);
        });
    }

    public void Init(StaticEnemyData staticData)
    {
        this.staticData = staticData;
        this.data = new EnemyData();

        data.bio = new EnemyBioData {
            level = 0,
        };

        // hp, defence, attack and magic start at zero and get real base values from SetData;
        // resistances come straight from static data.
        data.combat = new CombatData {
            hp = new IntStat(0, int.MinValue, int.MaxValue),
            defence = new IntStat(0, int.MinValue, int.MaxValue),
            attack = new IntStat(0, int.MinValue, int.MaxValue),
            magic = new IntStat(0, int.MinValue, int.MaxValue),
            physicalResistance = new IntStat(staticData.basePhysicalResistance, int.MinValue, int.MaxValue),
            magicalResistance  = new IntStat(staticData.baseMagicalResistance, int.MinValue, int.MaxValue),

            baseAttackSpeed = new FloatReactiveProperty(staticData.baseAttackSpeed),
            increasedAttackSpeed = new IntStat(staticData.increasedAttackSpeed, -100, 600),
            baseAttackTime = new FloatReactiveProperty(staticData.baseAttackTime),
            
            currentHealth = new IntReactiveProperty(0),
            currentDefence = new IntReactiveProperty(0),

            physicalBuff = new IntStat(0, -1000, 1000),
            magicalBuff  = new IntStat(0, -1000, 1000)
        };

        data.worldmap = new EnemyWorldMapData {
            lastPosition = new Vector3ReactiveProperty(Vector3.zero),
            position = new Vector3ReactiveProperty(Vector3.zero),
            facing = new Vector3ReactiveProperty(Vector3.zero),
            moveSpeed = new FloatStat(staticData.moveSpeed, float.MinValue, float.MaxValue),
            isMoving = new BoolReactiveProperty(),
        };

        data.ai = new EnemyAIData {
            currentBehaviour = staticData.behaviourLowLOD,
            attackTimeElapsed = 0,
            wanderTime = 0,
            wanderTimeMin = 2,
            wanderTimeMax = 5,
            wanderTimeElapsed = 0,
            castTimers = new float[staticData.skills.Length],
        };

        // Each position change re-sorts all body sprites by world y, so lower enemies draw in
        // front. It also updates the grid, but only once a cell has been assigned.
        data.worldmap.position.Subscribe(v => {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sortingOrder = Formula.GetSortingOrder(v.y);
            }

            if (cell != null)
            {
                Game.instance.gameData.world.grid.UpdateElementPosition(this);
            }
        });

        data.worldmap.facing.Subscribe((facing) => {
            // A positive y in the facing vector means the enemy faces away from the camera.
            var isBack = facing.y > 0f;
            animator.SetFloat(isFacingBackHash, isBack ? 1f : 0f);

            // The sign of the container's x scale is forced to match the horizontal direction,
            // with x = 0 counting as right. Back-facing art is then mirrored once more. For
            // example, facing (1, 1) gives a negative x scale and facing (1, -1) a positive one.
            bool lookRight = facing.x >= 0;
            var localScale = enemyContainer.transform.localScale;
            if (lookRight) {
                if (localScale.x < 0)
                {
                    localScale.x *= -1;
                }
            }
            else
            {
                if (localScale.x > 0)
                {
                    localScale.x *= -1;
                }
            }

            if (isBack)
            {
                localScale.x *= -1;
            }

            enemyContainer.transform.localScale = localScale;
        });

        // The animation speed multiplier is recomputed from the whole combat data whenever
        // increasedAttackSpeed changes.
        data.combat.increasedAttackSpeed.Subscribe(_ => { animator.SetFloat(attackSpeedMultiplierHash, Formula.GetAttackSpeedMultiplier(data.combat)); });

        data.worldmap.moveSpeed.Subscribe(_ => { animator.SetFloat(moveSpeedMultiplierHash, Formula.GetMoveSpeedMultiplier(data.worldmap.moveSpeed)); });
        // Animation pause freezes the animator by setting its speed to 0 instead of disabling it.
        Game.instance.gameData.system.IsAnimationPaused.Subscribe(v => { animator.speed = v ? 0 : 1; });
    }

    /// <summary>
    /// Rebuilds level-scaled base stats, refills health and defence, and resets attack and cast
    /// timers and AI sensing. Init must have created data first.
    /// </summary>
    public void SetData(int level)
    {
        data.bio.level = level;

        var statMultiplier = 1.0f;

        // The anonymous type lets the modifier branch swap in all three multipliers at once, with
        // 1.0 for each when the modifier is off.
        var statMultipliers = new { healthAndDefence = statMultiplier, attack = statMultiplier, magic = statMultiplier };

        if (Game.instance.mewManager.IsModifierActive(MewGameModifiers.StrongerEnemies))
        {
            statMultipliers = new { 
                healthAndDefence = Game.instance.staticGameData.values.mewGameConfig.enemyHpMultiplier, 
                attack = Game.instance.staticGameData.values.mewGameConfig.enemyAttackMultiplier,
                magic = Game.instance.staticGameData.values.mewGameConfig.enemyMagicMultiplier
            };
        }

        // Results are rounded to the nearest int; for example, a level value of 120.4 with a
        // multiplier of 1.5 gives 180.6, stored as 181. Defence gets no multiplier.
        data.combat.hp.baseValue = Mathf.RoundToInt(Formula.GetStatValue(staticData.baseHealth, staticData.healthMultiplierPerLevel, level) * statMultipliers.healthAndDefence);
        data.combat.defence.baseValue = Mathf.RoundToInt((float)Formula.GetStatValue(staticData.baseDefence, staticData.defenceMultiplierPerLevel, level));

        data.combat.attack.baseValue = Mathf.RoundToInt(Formula.GetStatValue(staticData.baseAttack, staticData.attackMultiplierPerLevel, level) * statMultipliers.attack);
        data.combat.magic.baseValue = Mathf.RoundToInt(Formula.GetStatValue(staticData.baseMagic, staticData.magicMultiplierPerLevel, level) * statMultipliers.magic);

        // Current pools are filled from the stats' Value, not baseValue, so any modifiers those
        // stats apply are included.
        data.combat.currentHealth.Value = data.combat.hp.Value;
        data.combat.currentDefence.Value = data.combat.defence.Value;

        data.ai.attackTimeElapsed = 0;
        for (int i = 0; i < staticData.skills.Length; i++)
        {
            data.ai.castTimers[i] = 0;
        }
        data.ai.hasSensedPlayer = false;
        // Behaviour falls back to low LOD; SetAIActive raises it again when the grid cell is
        // active.
        data.ai.currentBehaviour = staticData.behaviourLowLOD;
    }

    void Pushback(Vector3 direction)
    {
        // An attacking enemy is anchored (see OnAttackAnimationStart), so pushback is skipped
        // entirely.
        if (isAttacking)
        {
            return;
        }

        // Starts the cooldown that UpdateEnemy counts down before another pushback is allowed.
        canBePushedBack = false;
        isPushedBack = true;
        pushback = direction * pushbackValues.force;

        // Tweens the rigidbody from its current position to position plus pushback in fixed-update
        // steps. The setter drops steps if an attack starts mid-tween. Targeting rb lets a DOKill
        // on the rigidbody stop it, and completion re-enables normal movement.
        DOTween.To(() => { return rb.position; }, 
            (v) => { if (!isAttacking) { rb.MovePosition(v); } },
            rb.position + pushback, pushbackValues.duration)
                    .SetEase(Ease.OutExpo).SetUpdate(UpdateType.Fixed).SetTarget(rb).OnComplete(() => {
                        isPushedBack = false;
                    });
    }

    void Shake()
    {
        var shakeValues = Game.instance.staticGameData.values.visuals.enemyOnHitShake;
        // Resetting the local position before killing the old shake keeps repeated hits from
        // leaving the sprite offset.
        enemyContainer.transform.localPosition = Vector3.zero;
        enemyContainer.transform.DOKill();
        enemyContainer.transform.DOShakePosition(shakeValues.duration, shakeValues.strength, shakeValues.vibrato);
    }

    /// <summary>
    /// Physics-step movement: steps toward moveTarget by at most moveSpeed times dt, so it never
    /// overshoots. It does nothing during a pushback tween.
    /// </summary>
    public void FixedUpdateEnemy(float dt)
    {
        if (isPushedBack)
        {
            return;
        }

        if (data.worldmap.isMoving.Value)
        {
            rb.MovePosition(Vector3.MoveTowards(rb.position, moveTarget, data.worldmap.moveSpeed.Value * dt));
        }
    }

    public void UpdateEnemy(float dt)
    {
        // Pushback cooldown: when the timer reaches zero or below, it is reloaded with the
        // interval and pushback is allowed again.
        if (!canBePushedBack)
        {
            pushbackTimeElapsed -= dt;
            if (pushbackTimeElapsed <= 0)
            {
                pushbackTimeElapsed = pushbackValues.interval;
                canBePushedBack = true;
            }
        }

        // Copies the transform position into the reactive property, which drives sprite sorting
        // and grid updates through the Init subscription.
        data.worldmap.position.Value = cachedTransform.position;
        if (data.worldmap.isMoving.Value)
        {
            // Unity's Vector3 equality is approximate, and MoveTowards lands exactly on the
            // target, so arrival is detected reliably.
            if (data.worldmap.position.Value == moveTarget)
            {
                data.worldmap.isMoving.Value = false;
            }
        }
    }

    /// <summary>
    /// Ignored while attacking, so an attack can't be walked out of; otherwise it faces the target
    /// and starts movement for FixedUpdateEnemy.
    /// </summary>
    public void MoveTowards(Vector3 moveTarget)
    {
        if (!isAttacking)
        {
            this.moveTarget = moveTarget;
            LookAt(moveTarget);
            data.worldmap.isMoving.Value = true;
        }
    }

    public void LookAt(Vector3 lookAt)
    {
        // Uses the position last copied in UpdateEnemy, not the live transform.
        var facing = lookAt - data.worldmap.position.Value;
        data.worldmap.facing.Value = facing;
    }

    /// <summary>
    /// Only the rising edge matters: the trigger fires when asked to attack and not already
    /// attacking. Passing false does nothing, since the animation callbacks manage isAttacking.
    /// </summary>
    public void SetAttack(bool attacking)
    {
        if (attacking && !isAttacking)
        {
            animator.SetTrigger(attackHash);
        }
    }

    // ICombatEntity
    public CombatData GetCombatData()
    {
        return data.combat;
    }

    public void Win()
    {
    }

    public void Lose()
    {
    }

    public Collider2D GetHitbox()
    {
        return hitBox;
    }

    public Attack GetAttack()
    {
        return attack;
    }

    public SpriteRenderer[] GetBodySprites()
    {
        return bodySprites;
    }

    public Vector3 GetPosition()
    {
        return data.worldmap.position.Value;
    }

    // quest icon
    [SerializeField] GameObject questMarkerObj;
    SpriteRenderer questArrowSprite;

    /// <summary>
    /// Shows or hides the quest marker. When shown, the arrow is reset to its cached scale and
    /// pulses by 0.1 every 0.25 s forever, until DOKill stops it.
    /// </summary>
    public void SetIsQuestObjective(bool isQuestObjective)
    {
        this.isQuestObjective = isQuestObjective;
        questMarkerObj.SetActive(isQuestObjective);
        if (isQuestObjective)
        {
            questArrowSprite.transform.DOKill();
            questArrowSprite.transform.localScale = cachedArrowSpriteScale;
            questArrowSprite.transform.DOBlendableScaleBy(new Vector3(0.1f, 0.1f, 0.1f), 0.25f).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            questArrowSprite.transform.DOKill();
        }
    }

    // targeting circle
    [SerializeField] GameObject targetingCircle;
    SpriteRenderer targetingCircleSprite;
    Transform targetingCircleTransform;
    bool isTargeted;
    Vector3 cachedMarkerSpriteScale, desiredMarkerSpriteScale, cachedArrowSpriteScale;

    /// <summary>
    /// Switches the attack range, hitbox and sensor colliders together and picks the high- or
    /// low-LOD behaviour to match.
    /// </summary>
    public void SetAIActive(bool active)
    {
        attackRange.enabled = active;
        hitBox.enabled = active;
        sensor.enabled = active;
        data.ai.currentBehaviour = active ? staticData.behaviourHighLOD : staticData.behaviourLowLOD;
    }

    public void SetTargeted(bool targeted)
    {
        if (targeted)
        {
            // Color.black has alpha 1, which restores visibility after the alpha 0 from Awake or
            // an earlier fade-out.
            targetingCircleSprite.color = Color.black;

            targetingCircleTransform.DOKill();
            targetingCircleSprite.DOKill();
            targetingCircleTransform.localScale = cachedMarkerSpriteScale;
            // The circle pops to desiredMarkerSpriteScale in 0.175 s with overshoot and settles
            // back in 0.075 s. It then pulses between 1x and 1.1x indefinitely.
            var seq = DOTween.Sequence();
            seq.Append(targetingCircleTransform.DOScale(desiredMarkerSpriteScale, 0.175f).SetEase(Ease.OutBack));
            seq.Append(targetingCircleTransform.DOScale(cachedMarkerSpriteScale, 0.075f).SetEase(Ease.Linear));
            seq.OnStart(() => { targetingCircle.SetActive(true); }).
                OnComplete(()
                => {
                    targetingCircleTransform.localScale = cachedMarkerSpriteScale;
                    targetingCircleTransform.DOScale(cachedMarkerSpriteScale * 1.1f, 0.25f).SetLoops(-1, LoopType.Yoyo);
                });
        }
        else
        {
            // Both tween sets are killed first so a running pop or pulse can't re-enable the
            // circle while it fades out.
            targetingCircleTransform.DOKill();
            targetingCircleSprite.DOKill();
            targetingCircleSprite.DOFade(0, 0.3f).OnComplete(() => {
                targetingCircle.SetActive(false);
            });
        }
        // Remembered so Show can restore the circle after a Hide.
        isTargeted = targeted;
    }

    public void Despawn()
    {
        // Despawning is only announced; whatever handles DESPAWN on the game stream does the
        // actual removal.
        Game.gameStream.Publish(new EnemyEvent{type = EnemyEvent.EventType.DESPAWN, enemy = this});
    }

    public void OnActivate()
    {
        animator.enabled = true;
        rb.simulated = true;
    }

    /// <summary>
    /// Turns off animation and physics, snaps back to the parent's origin and stops the walk flag.
    /// </summary>
    public void OnDeactivate()
    {
        animator.enabled = false;
        rb.simulated = false;
        transform.localPosition = Vector3.zero;
        data.worldmap.isMoving.Value = false;
    }

    /// <summary>
    /// Returns the enemy to a blank state: cancels pending fade callbacks, clears markers, tints,
    /// tells and grid membership, resets position, stats, animation, colliders and constraints.
    /// </summary>
    public void Cleanup()
    {
        sub.Clear();
        
        // Reset Marker Icons
        SetIsQuestObjective(false);

        for (int i = 0; i < allSprites.Length; i++)
        {
            allSprites[i].DOKill();
            // Killing tweens first stops death or Show fades from overwriting the reset colour.
            allSprites[i].color = Color.black;
        }
        bodyTint.Reset();

        if (tell != null)
        {
            VFXSystem.current.ReturnTell(tell);
            tell = null;
        }

        // Removing itself from its cell keeps the grid from holding a stale element.
        if (cell != null)
        {
            cell.RemoveElement(this);
        }
        // Sets the rigidbody and the reactive position to zero together, so the position
        // subscription sees the reset.
        data.worldmap.position.Value = rb.position = Vector3.zero;
        enemyContainer.transform.localPosition = Vector3.zero;
        data.worldmap.isMoving.Value = false;
        // Resets stats to level 1 and refills health and defence.
        SetData(1);

        animator.ResetTrigger(dieHash);
        animator.ResetTrigger(attackHash);
        animator.ResetTrigger(stopAttackHash);
        animator.Play(idleHash, -1, 0);

        questMarkerObj.SetActive(false);

        targetingCircle.SetActive(false);
        isTargeted = false;

        // Also disables the hitbox, which stays off after a death.
        SetAIActive(false);
        isActive = false;
        // Releases the position freeze left by an attack that never reached OnAttackAnimationEnd.
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
    }

    /// <summary>
    /// Fades body sprites in over 0.5 s and restores the markers from their stored flags; Hide is
    /// the reverse and hides the markers at once.
    /// </summary>
    public void Show()
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].DOFade(1, 0.5f);
        }

        questMarkerObj.SetActive(isQuestObjective);
        targetingCircle.SetActive(isTargeted);
    }

    public void Hide()
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].DOFade(0, 0.5f);
        }

        questMarkerObj.SetActive(false);
        targetingCircle.SetActive(false);
    }

    /// <summary>
    /// Each renderer first jumps to the inverse alpha (1 - opacity) and then fades to opacity. For
    /// example, FadeTo(0, 1) goes from opaque to invisible in one second, and FadeTo(0.3, 1) goes
    /// from 0.7 to 0.3.
    /// </summary>
    public void FadeTo(float opacity, float duration, Action onComplete = null)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetAlpha(opacity);

            var sr = renderers[i];
            sr.DOKill();
            var clr = sr.color;
            clr.a = 1.0f - opacity;
            sr.color = clr;
            sr.DOFade(opacity, duration);
        }

        // onComplete runs from the timer's completion callback after duration seconds. The timer
        // is added to sub, so Cleanup cancels it and onComplete never fires.
        Observable.Timer(TimeSpan.FromSeconds(duration))
        .Subscribe((_) => {}, () => { if (onComplete != null) { onComplete(); } }).AddTo(sub);
    }

    public Attack attack;

    // ICombatAnimationHandler
    EnemyTell tell;
    
    /// <summary>
    /// VFX name used to fetch the attack warning circle from VFXSystem.
    /// </summary>
    const string ENEMY_TELL_NAME = "tell_circle";

    /// <summary>
    /// Called by the attack animation. Marks the attack, spawns a tell circle scaled to the attack
    /// range radius (attackRange must be a CircleCollider2D) and freezes the rigidbody so nothing
    /// moves it during the wind-up.
    /// </summary>
    public void OnAttackAnimationStart()
    {
        isAttacking = true;
        tell = VFXSystem.current.PlayTell(ENEMY_TELL_NAME, transform.position);
        tell.transform.localScale *= Formula.GetTellCircleScaleFactor((attackRange as CircleCollider2D).radius);
        rb.constraints = RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePosition;
    }

    /// <summary>
    /// Forwards the animation progress to the tell so its fill tracks the wind-up.
    /// </summary>
    public void OnAttackAnimationUpdate(float progress)
    {
        if (tell != null)
        {
            tell.progress.Value = progress;
        }
    }

    /// <summary>
    /// At the hit frame, an ATTACK event carrying this enemy's attack goes on the game stream for
    /// the combat system to resolve, and the tell is returned.
    /// </summary>
    public void OnAttackAnimationHit()
    {
        Game.gameStream.Publish(new CombatEvent{
            type = CombatEvent.EventType.ATTACK,
            source = this,
            attack = attack,
        });

        if (tell != null)
        {
            VFXSystem.current.ReturnTell(tell);
            tell = null;
        }
    }

    /// <summary>
    /// Releases the tell if the hit frame never returned it, ends the attack and lifts the position
    /// freeze.
    /// </summary>
    public void OnAttackAnimationEnd()
    {
        if (tell != null)
        {
            VFXSystem.current.ReturnTell(tell);
            tell = null;
        }

        isAttacking = false;
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
    }

    public void OnHitAnimationStart()
    {
    }

    public void OnHitAnimationEnd()
    {
    }

    public void OnDeathAnimationStart()
    {
    }

    /// <summary>
    /// Only cat-prefix enemies finish death here: fade over the monster fade duration, death sound
    /// and dying VFX, then DIED. All other types are handled by the END handler in Start.
    /// </summary>
    public void OnDeathAnimationEnd()
    {
        if (StringUtils.StartsWith(staticData.enemyPrefab.name, EnemyType.Cat))
        {
            var fadeTime = Game.instance.staticGameData.values.visuals.monsterDyingFadeDuration;
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].DOFade(0, fadeTime).SetEase(Ease.OutExpo);
            }
            Game.instance.audioManager.PlayEffect(SoundEffect.EnemyDeath);
            VFXSystem.current.Play(VisualEffect.Dying, data.worldmap.position.Value);
            Observable.Timer(TimeSpan.FromSeconds(fadeTime)).
                Subscribe((_) => {
                    Game.gameStream.Publish(new EnemyEvent{type = EnemyEvent.EventType.DIED, enemy = this});
                });
        }
    }

    public void OnWakeAnimationStart()
    {
    }

    public void OnWakeAnimationEnd()
    {
    }

    public void OnDashAnimationStart()
    {
    }

    public void OnDashAnimationEnd()
    {
    }

    public void OnTakeOffAnimationEnter()
    {
    }

    public void OnTakeOffAnimationExit()
    {
    }

    public void OnLandAnimationEnter()
    {
    }

    public void OnLandAnimationUpdate(float t)
    {
    }

    public void OnLandAnimationExit()
    {
    }

    /// <summary>
    /// Shake always plays on a resolved hit, while the displacement only happens once the pushback
    /// cooldown allows it.
    /// </summary>
    public void Knockback(Vector3 direction)
    {
        if (canBePushedBack)
        {
            Pushback(direction);
        }
        Shake();
    }

    public Stats GetStats()
    {
        return new Stats {
            health = data.combat.hp,
            defence = data.combat.defence,
            attack = data.combat.attack,
            magic = data.combat.magic,
            moveSpeed = data.worldmap.moveSpeed,
            increasedAttackSpeed = data.combat.increasedAttackSpeed,
            physicalResistance = data.combat.physicalResistance,
            magicResistance = data.combat.magicalResistance,
            physicalBuff = data.combat.physicalBuff,
            magicalBuff = data.combat.magicalBuff
        };
    }

    public bool isActive = false;

    /// <summary>
    /// Set by the world grid; while null, position changes don't update the grid.
    /// </summary>
    public WorldGridCell cell { get; set; }
    public void OnGridCellBecameActive()
    {
        isCellActive = true;
        SetAIActive(true);
    }

    public bool isCellActive;

    /// <summary>
    /// When the enemy's cell goes inactive, it drops to low-LOD AI. It despawns only if its
    /// spawner's cell is also inactive, so enemies near an active spawner stay around.
    /// </summary>
    public void OnGridCellBecameInactive()
    {
        isCellActive = false;
        SetAIActive(false);

        if (!spawner.isCellActive) {
            Despawn();
        }
    }

    public void OnGridCellReset()
    {
    }
}
