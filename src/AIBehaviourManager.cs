using System.Collections;
using System.Collections.Generic;

using UnityEngine;

// ai behaviour manager
// responsible for running enemy behaviours
public class AIBehaviourManager : MonoBehaviour 
{
  // dictionary of behaviour definitions from game data provided by game
  Dictionary<string, IBTNode> behaviours;

  // enemies handled by behaviour manager
  List<Enemy> enemies;

  // cached behaviours
  IBTNode cachedPausedBehaviour;
  
  // cached player hitbox layer maxk for use with overlaps
  int cachedPlayerHitBoxMask;

  // frame budget info
  const float MaxFrameTime = 0.1f;
  int frames;
  float frameTime;
  float lastRealtime;
  float timeSpent;

  // buffered queue used for managing updates of enemyies
  CircularBuffer<Enemy> buffer;

  // update interval
  float updateInterval = 0.1f;

  // data associated with behaviour trees
  BTState state = new BTState();

  // update routine wait for signal
  WaitForSeconds waitForUpdateInterval;

  // get said behavriour provided by some id
  public IBTNode GetBehaviour(string id) 
  {
    IBTNode behaviour;
    if(behaviours.TryGetValue(id, out behaviour)) 
    {
      return behaviour;
    }
    Debug.LogErrorFormat("AIBehaviourManager::GetBehaviour - missing behaviour for id {0}", id);
    return null;
  }
  
  // lifecycle / init hook
  void Awake() 
  {
    // This is the same dictionary instance held by game data, so the trees added in
    // InitEnemyBehaviours are what GetBehaviour later finds.
    behaviours = Game.instance.gameData.ai.behaviours;
    enemies = Game.instance.gameData.world.enemies;
    buffer = new CircularBuffer<Enemy>(64);
    cachedPlayerHitBoxMask = LayerMask.GetMask("PlayerHitBox");
    // Dictionary.Add throws if a key already exists, so this must run only once for a given game
    // data instance.
    InitEnemyBehaviours();
  }

  // lifecycle / init hook
  void Start() 
  {
    // Start runs after every Awake, so the "paused" tree has already been added by this point.
    cachedPausedBehaviour = GetBehaviour("paused");
    waitForUpdateInterval = new WaitForSeconds(updateInterval);
    StartCoroutine(UpdateEnemies());
  }

  // update coroutine for buffering enemies per update interval
  IEnumerator UpdateEnemies() 
  {
    while(true) 
    {
      // Update counts frames from here on, so the next tick's deltaTime covers the frames since
      // the last enqueue.
      frames = 0;
      int length = enemies.Count;
      for(int i = 0; i < length; i++) 
      {
        // Every interval re-enqueues all enemies, including ones still waiting in the buffer from
        // the previous round.
        buffer.Enqueue(enemies[i]);
      }
      yield return waitForUpdateInterval;
    }
  }

  // lifecycle / update hook
  void Update() 
  {
    float deltaTime = Time.deltaTime;
    // The budget is a fraction of one target frame; at 60 fps it is 0.1 * (1/60), about 1.7 ms of
    // processing per frame.
    timeSpent = 0f;
    frames++;
    
    // keep processing buffered enemies in queue if there is time prior to next fixed update interval
    while(buffer.Count > 0 && timeSpent < (MaxFrameTime * (1f / Application.targetFrameRate))) 
    {
      // capture time
      lastRealtime = Time.realtimeSinceStartup;

      // find behaviour based on current status of enemy
      Enemy enemy = buffer.Dequeue();
      if(enemy.isActive) 
      {
        // The tree is looked up on every tick from the enemy's currentBehaviour id, so changing
        // that id switches the tree on the next tick. While the game is paused, every active enemy
        // runs the paused tree instead of its own.
        IBTNode behaviour = Game.instance.IsPaused ? cachedPausedBehaviour : GetBehaviour(enemy.data.ai.currentBehaviour);

        // update state and invoke tick hook in behaviour tree
        state.deltaTime = updateInterval + (deltaTime * frames);
        // One BTState instance is reused for every enemy, so tree nodes must read it during Update
        // and never keep it.
        state.enemy = enemy;
        behaviour.Update(state);
      }
      else if(enemy.data.ai.hasSensedPlayer)
      {
        // Inactive enemies never run SensePlayer, so the flag is cleared here and listeners get
        // the matching untarget event.
        enemy.data.ai.hasSensedPlayer = false;
        Game.gameStream.Publish(new EnemyEvent()
        {
          type = EnemyEvent.EventType.UNTARGETED_PLAYER,
          enemy = enemy
        });
      }

      // sum time spent in update
      timeSpent += Time.realtimeSinceStartup - lastRealtime;
    }
  }

  // create behaviour data for all enemies in game
  void InitEnemyBehaviours() 
  {
    Dictionary<string, IBTNode> behaviours = Game.instance.gameData.ai.behaviours;
    behaviours.Add("hostile", CreateHostileBehaviour());
    behaviours.Add("wander", CreateWanderBehaviour());
    behaviours.Add("paused", CreatePausedBehaviour());
  }

  // create paused behaviour
  IBTNode CreatePausedBehaviour() 
  {
    System.Func<BTState, BTStatus> pausedBehaviourFn = (state) => 
    {
      state.enemy.data.worldmap.isMoving.Value = false;
      return BTStatus.Success;
    };

    BTBuilder behaviourTreeBuilder = new BTBuilder();
    IBTNode tree = behaviourTreeBuilder
      .Sequence()
        .Do("Paused", pausedBehaviourFn)
      .End()
    .Build();
    return tree;
  }

  // create hostile behaviour data for an enemy, given reference to entity object, and some other data per enemy
  IBTNode CreateHostileBehaviour() 
  {

    // sense player
    System.Func<BTState, BTStatus> sensePlayerFn = (state) => 
    {

      // check overlaps w/ area provided by sensor 
      bool hasSensedPlayer = state.enemy.sensor.IsTouchingLayers(cachedPlayerHitBoxMask);

      // in the case where state is changed, emit event for enemy
      if(hasSensedPlayer && !state.enemy.data.ai.hasSensedPlayer) 
      {
        state.enemy.data.ai.hasSensedPlayer = true;
        Game.gameStream.Publish(new EnemyEvent()
        {
          type = EnemyEvent.EventType.TARGETED_PLAYER,
          enemy = state.enemy
        });
      }
      else if (!hasSensedPlayer && state.enemy.data.ai.hasSensedPlayer) 
      {
        state.enemy.data.ai.hasSensedPlayer = false;
        Game.gameStream.Publish(new EnemyEvent()
        {
          type = EnemyEvent.EventType.UNTARGETED_PLAYER,
          enemy = state.enemy
        });
      }

      // This node always returns Failure; it exists only to update the sensed flag and emit change
      // events.
      return BTStatus.Failure;
    };

    // update cast timers
    System.Func<BTState, BTStatus> updateCastTimersFn = (state) => 
    {
      int length = state.enemy.data.ai.castTimers.Length;
      for(int i = 0; i < length; i++) 
      {
        // Timers are clamped at zero, and the cast check fires once a timer reaches zero or below.
        state.enemy.data.ai.castTimers[i] = Mathf.Max(state.enemy.data.ai.castTimers[i] - state.deltaTime, 0f);
      }
      return BTStatus.Success;
    };
    
    // update attack timer
    System.Func<BTState, BTStatus> updateAttackTimerFn = (state) => 
    {
      // This counts down despite its name; an attack is allowed once it reaches zero.
      state.enemy.data.ai.attackTimeElapsed = Mathf.Max(state.enemy.data.ai.attackTimeElapsed - state.deltaTime, 0f);
      return BTStatus.Success;
    };

    // check for attack
    System.Func<BTState, bool> attackRangeConditionFn = (state) => 
    {
      return state.enemy.attackRange.IsTouchingLayers(cachedPlayerHitBoxMask);
    };

    BTBuilder behaviourTreeBuilder = new BTBuilder();
    // The Parallel updates sensing and timers, then tries casting. The selector then picks attack
    // when in range, chase when out of range and not attacking, and otherwise wander when out of
    // range.
    IBTNode tree = 
      behaviourTreeBuilder
        .Parallel()
          .Do("SensePlayer", sensePlayerFn)
          .Do("UpdateCastTimers", updateCastTimersFn)
          .Do("UpdateAttackTimer", updateAttackTimerFn)
          .Splice(CreateCastBehaviour())
          .Selector()
            .Sequence()
              .Condition("CheckAttackRange", attackRangeConditionFn)
              .Splice(CreateAttackBehaviour())
            .End()
            .Sequence()
              .Invert()
                .Condition("CheckAttackRange", attackRangeConditionFn)
              .End()
              .Invert()
                .Condition("CheckAttacking", (state) => { return state.enemy.isAttacking; })
              .End()
              .Splice(CreateChaseBehaviour())
            .End()
            .Sequence()
              .Invert()
                .Condition("CheckAttackRange", attackRangeConditionFn)
              .End()
              .Splice(CreateWanderBehaviour())
            .End()
          .End()
        .End()
      .Build();
    return tree;
  }

  // create a wander behaviour data for an enemy, given reference to entity, and some other data per enemy
  IBTNode CreateWanderBehaviour() 
  {
    // check interval
    System.Func<BTState, BTStatus> checkWanderIntervalFn = (state) => 
    {
      EnemyAIData ai = state.enemy.data.ai;
      ai.wanderTimeElapsed += state.deltaTime;
      // The node returns Running until wanderTime has accumulated, then rolls a new wanderTime.
      // For example, a wanderTime of 2 at 0.15 per tick lets Wander run about every 14 ticks.
      if(ai.wanderTimeElapsed >= ai.wanderTime) 
      {
        ai.wanderTime = Random.Range(ai.wanderTimeMin, ai.wanderTimeMax);
        ai.wanderTimeElapsed = 0f;
        return BTStatus.Success;
      }
      return BTStatus.Running;
    };

    // do wander behaviour
    System.Func<BTState, BTStatus> wanderFn = (state) => 
    {
      // get random heading
      Vector2 heading = state.enemy.spawner.GetRandomPointInSpawner();
      state.enemy.MoveTowards(heading);
      return BTStatus.Success;
    };

    BTBuilder behaviourTreeBuilder = new BTBuilder();
    IBTNode tree = behaviourTreeBuilder.Sequence()
      .Do("CheckWanderInterval", checkWanderIntervalFn)
      .Do("Wander", wanderFn)
    .End().Build();
    return tree;
  }

  // create a cast behaviour data for enemy via reference to entity and some other data per enemy
  IBTNode CreateCastBehaviour() 
  {
    System.Func<BTState, bool> aliveConditionFn = (state) => 
    {
      return state.enemy.data.combat.currentHealth.Value > 0;
    };
    
    System.Func<BTState, bool> targetedConditionFn = (state) => 
    {
      return state.enemy.data.ai.hasSensedPlayer;
    };

    // cast action
    System.Func<BTState, BTStatus> castFn = (state) => 
    {
      bool hasCasted = false;
      int length = state.enemy.staticData.skills.Length;
      for(int i = 0; i < length; i++) 
      {
        StaticEnemyData.Skill skill = state.enemy.staticData.skills[i];
        // castTimers is indexed in step with staticData.skills, so it must be at least as long.
        // Every ready skill casts in the same tick.
        if(state.enemy.data.ai.castTimers[i] <= 0f) {
          
          // emit cast signal
          Game.gameStream.Publish(new CombatEvent() 
          {
            type = CombatEvent.EventType.SKILL,
            source = state.enemy,
            skill = new Skill(Game.instance.skillManager.GetSkillData(skill.id), skill.level)
          });

          // reset timer
          state.enemy.data.ai.castTimers[i] = skill.interval;
          hasCasted = true;
        }
      }
      // Failure means no skill was off cooldown on this tick.
      return hasCasted ? BTStatus.Success : BTStatus.Failure;
    };
    
    BTBuilder behaviourTreeBuilder = new BTBuilder();
    IBTNode tree = behaviourTreeBuilder
      .Sequence()
        .Condition("IsAlive", aliveConditionFn)
        .Condition("HasSensedPlayer", targetedConditionFn)
        .Do("Cast", castFn)
      .End()
    .Build();
    return tree;
  }

  // create an attack behaviour data for an enemy given reference to entity and some other data per enemy 
  IBTNode CreateAttackBehaviour() 
  {

    // is alive condition
    System.Func<BTState, bool> aliveConditionFn = (state) => 
    {
      return state.enemy.data.combat.currentHealth.Value > 0;
    };

    // face player
    System.Func<BTState, BTStatus> facePlayerFn = (state) => 
    {
      // The enemy turns to face the player before the cooldown and range checks, so it keeps
      // facing the player while on cooldown.
      state.enemy.LookAt(Game.instance.player.GetPosition());
      return BTStatus.Success;
    };

    // check attack timer
    System.Func<BTState, bool> attackTimerConditionFn = (state) => 
    {
      EnemyAIData ai = state.enemy.data.ai;
      return ai.attackTimeElapsed <= 0f;
    };

    // check attack range
    System.Func<BTState, bool> attackRangeConditionFn = (state) => 
    {
      return state.enemy.attackRange.IsTouchingLayers(cachedPlayerHitBoxMask);
    };

    // halt
    System.Func<BTState, BTStatus> stopFn = (state) => 
    {
      state.enemy.data.worldmap.isMoving.Value = false;
      return BTStatus.Success;
    };

    // attack behaviour
    System.Func<BTState, BTStatus> attackFn = (state) => 
    {
      CombatData combat = state.enemy.GetCombatData();
      // With a non-positive base attack time the enemy never attacks and its timer is not reset,
      // yet the node still reports Success.
      if(combat.baseAttackTime.Value > 0f) 
      {
        state.enemy.SetAttack(true);

        // reset attack timer
        EnemyAIData ai = state.enemy.data.ai;
        ai.attackTimeElapsed = Formula.GetAttackInterval(combat);
      }
      return BTStatus.Success;
    };

    BTBuilder behaviourTreeBuilder = new BTBuilder();
    IBTNode tree = behaviourTreeBuilder
      .Sequence()
        .Condition("IsAlive", aliveConditionFn)
        .Do("FacePlayer", facePlayerFn)
        .Condition("CheckAttackInterval", attackTimerConditionFn)
        .Condition("CheckAttackRange", attackRangeConditionFn)
        .Do("StopMove", stopFn)
        .Do("Attack", attackFn)
      .End().Build();
    return tree;
  }

  // create a chase behaviour data for enemy via reference to entity
  IBTNode CreateChaseBehaviour() 
  {

    // alive condition
    System.Func<BTState, bool> aliveConditionFn = (state) => 
    {
      return state.enemy.data.combat.currentHealth.Value > 0;
    };
    
    // check if player is in range of enemy
    System.Func<BTState, bool> targetedConditionFn = (state) => 
    {
      return state.enemy.data.ai.hasSensedPlayer;
    };

    // chase player
    System.Func<BTState, BTStatus> chasePlayerFn = (state) => 
    {
      state.enemy.MoveTowards(Game.instance.gameData.player.worldmap.position.Value);
      return BTStatus.Success;
    };
    
    BTBuilder behaviourTreeBuilder = new BTBuilder();
    IBTNode tree = behaviourTreeBuilder.Sequence()
      .Condition("IsAlive", aliveConditionFn)
      .Condition("HasSensedPlayer", targetedConditionFn)
      .Do("ChasePlayer", chasePlayerFn)
    .End().Build();
    return tree;
  }

  public void Reset() {}
}
