/*
 * Runs a demo battle loop for a cat against a series of ever-stronger enemies. Initialize builds a
 * level-1 cat with 10 hp and 1 damage, finds the cat's controller and wires the stat and dungeon
 * buttons. The dungeon button either starts StartBattleCoroutine or, during battle, sets
 * m_Exiting, which is checked at the end of each round. Each round the enemy attacks first and
 * then the cat. An enemy's death grants xp, advances the wave and spawns the next enemy through
 * CreateNextEnemyCoroutine. The loop ends when the cat dies or an exit was requested, and
 * EndBattleCoroutine then restores hp, resets the wave and clears the state so a new run can
 * start. Index 0 of the controller and hp-text arrays is the cat and index 1 is the enemy.
 */
using System.Collections;
using DG.Tweening;
using Persistent;
using UnityEngine;
using UnityEngine.UI;

public class CoreLoopDemoWindow : CatQuest.UI.Window
{
    public enum State
    {
        NotStarted = 0,
        Battle,

        Max
    }

    [SerializeField] private Button m_DungeonButton = null;
    [SerializeField] private Text m_DungeonButtonText = null;

    [SerializeField] private Text m_StatusText = null;
    [SerializeField] private Text m_PointsText = null;
    [SerializeField] private Text m_LevelText = null;
    [SerializeField] private Text m_HpText = null;
    [SerializeField] private Text m_DmgText = null;
    [SerializeField] private Button m_AddHpButton = null;
    [SerializeField] private Button m_AddDmgButton = null;
    [SerializeField] private Text m_WaveText = null;
    [SerializeField] private Image m_XpProgressBar = null;
    [SerializeField] private Text m_XpProgressText = null;
    [SerializeField] private Text m_MaxWaveText = null;
    [SerializeField] private Text[] m_CharHpTexts = new Text[2] { null, null };

    private CharController[] m_CharControllers = new CharController[2] { null, null };

    private Persistent.EnemyData m_CurrEnemyData;
    /// <summary>
    /// Record of the last enemy spawned; GetNextEnemyData builds each new enemy from it, and
    /// EndBattleCoroutine resets it to default.
    /// </summary>
    private Persistent.EnemyData m_PrevEnemyData;
    private CatEntity m_CatEntity;
    private EnemyEntity m_EnemyEntity;
    private int m_Wave = 1;
    /// <summary>
    /// Set by the dungeon button during battle and read only at the end of a battle round.
    /// </summary>
    private bool m_Exiting = false;

    private Game m_Game;
    private Text m_DamageTextPrefab;
    private State m_State;
    private Coroutine m_BattleCoroutine;
    private int m_MaxWave;

    public override void Initialize(Game game)
    {
        m_Game = game;
        m_CatEntity = new CatEntity();
        m_CatEntity.Initialize(new CatData { stats = new CharacterData { level = 1, hp = 10, maxhp = 10, pdmg = 1 } });
        m_DamageTextPrefab = Resources.Load<Text>("Prefabs/UI/DamageFeedbackText");

        m_CharHpTexts[0].text = string.Format("Hp: {0}/{1}", 10, 10);
        m_CharHpTexts[1].text = string.Format("Hp: {0}/{1}", 10, 10);

        m_MaxWave = m_Wave = 1;
        RefreshStats();

        m_StatusText.text = string.Empty;
        m_CharHpTexts[1].gameObject.SetActive(false);
        m_AddHpButton.onClick.AddListener(() => { HandleClickAddStat(0); });
        m_AddDmgButton.onClick.AddListener(() => { HandleClickAddStat(1); });

        // If no "Cat" child is found, Initialize returns before the dungeon button gets a
        // listener, so no battle can be started; the stat buttons are already wired at that point.
        Transform catTransform = game.transform.Find("Cat");
        if (catTransform)
        {
            m_CharControllers[0] = catTransform.GetComponent<CharController>();
        }

        if (null == m_CharControllers[0])
        {
            Debug.LogWarning("Can't start battle, char controller is missing.");
            return;
        }

        RefreshCharHpTexts();
        m_DungeonButtonText.text = "Start\nDungeon";
        m_DungeonButton.onClick.AddListener(() => { OnClickDungeonButton(); });
    }

    private void HandleClickAddStat(int index)
    {
        if (null == m_CatEntity)
            return;

        switch (index)
        {
            // Index 0 raises hp and index 1 raises damage. Hp is refilled only outside battle, so
            // adding max hp mid-fight does not heal the cat.
            case 0:
                m_CatEntity.AddHp(1);
                if (State.NotStarted == m_State)
                {
                    m_CatEntity.RestoreHp();
                }
                RefreshCharHpTexts();
                break;
            case 1:
                m_CatEntity.AddPDmg(1);
                break;
            default:
                break;
        }

        RefreshStats();
    }

    private void RefreshStats()
    {
        // Wave texts are updated even when there is no cat entity yet.
        m_WaveText.text = "Wave: " + m_Wave;
        m_MaxWaveText.text = "Max Wave: " + m_MaxWave;
        if (null == m_CatEntity)
            return;

        m_LevelText.text = "Lv: " + m_CatEntity.data.stats.level;
        m_HpText.text = "Hp: " + m_CatEntity.data.stats.maxhp;
        m_DmgText.text = "Dmg: " + m_CatEntity.data.stats.pdmg;

        m_PointsText.text = "Points: " + m_CatEntity.extraStatPoints;

        int currentXp = m_CatEntity.data.stats.xp;
        int requiredXp = m_CatEntity.currentLevelData.nextXp;
        // Fill is the fraction of xp toward the next level; for example, 3 of 10 xp gives 0.3.
        m_XpProgressBar.fillAmount = (float)currentXp / requiredXp; 
        m_XpProgressText.text = currentXp + "/" + requiredXp;

        // The stat buttons are only hidden here; they are shown again when the cat levels up in
        // StartBattleCoroutine.
        if (0 >= m_CatEntity.extraStatPoints)
        {
            SetAddStatPointsEnabled(false);
        }
    }

    private void RefreshCharHpTexts()
    {
        if (null != m_CatEntity)
        {
            m_CharHpTexts[0].text = "Hp: " + m_CatEntity.data.stats.hp + "/" + m_CatEntity.data.stats.maxhp;
        }

        if (null != m_EnemyEntity)
        {
            m_CharHpTexts[1].text = "Hp: " + m_EnemyEntity.data.stats.hp + "/" + m_EnemyEntity.data.stats.maxhp;
        }
    }

    public void OnClickDungeonButton()
    {
        switch (m_State)
        {
            case State.NotStarted:
                // m_BattleCoroutine is cleared only at the end of EndBattleCoroutine, so a click
                // during the exit delay cannot start a second battle.
                if (null != m_BattleCoroutine)
                    return;
                m_BattleCoroutine = StartCoroutine(StartBattleCoroutine());
                break;
            case State.Battle:
                // Exiting is deferred: the current round finishes before the loop sees the flag.
                m_Exiting = true;
                break;
            default:
                break;
        }
    }

    private void GetNextEnemyData(ref Persistent.EnemyData data)
    {
        // Each enemy is one step above the previous one in level, xp, hp and damage. For example,
        // previous hp 4 gives hp 5 and maxhp 5.
        data = m_PrevEnemyData;

        ++data.stats.level;
        ++data.stats.xp;
        ++data.stats.hp;
        ++data.stats.pdmg;
        data.stats.maxhp = data.stats.hp;
        m_PrevEnemyData = data;
    }

    private void DestroyEnemyController()
    {
        if (null != m_CharControllers[1])
        {
            Destroy(m_CharControllers[1].gameObject);
            m_CharControllers[1] = null;
        }
        // Hides the enemy hp label even when no controller existed.
        m_CharHpTexts[1].gameObject.SetActive(false);
    }

    private void CreateDamageText(Vector3 worldPosition, int amount)
    {
        // Converts the world position to screen space because the label is placed as a GUI
        // element.
        Vector3 displayPosition = m_Game.worldCamera.WorldToScreenPoint(worldPosition);
        Text label = m_Game.guiSystem.InstantiateElement<Text>(m_DamageTextPrefab, displayPosition);
        label.text = "-" + amount;
        label.rectTransform.DOAnchorPosY(label.rectTransform.anchoredPosition.y + 20, 1.5f);
        // The label rises 20 units over 1.5 s while fading out over 1 s after a 0.5 s delay, then
        // destroys itself.
        label.DOFade(0, 1.0f).SetDelay(0.5f).OnComplete(() => { Destroy(label.gameObject); });
    }

    private void SetAddStatPointsEnabled(bool value)
    {
        m_AddHpButton.gameObject.SetActive(value);
        m_AddDmgButton.gameObject.SetActive(value);
    }

    private IEnumerator CreateNextEnemyCoroutine()
    {
        DestroyEnemyController();

        Debug.Log("Creating next enemy..");
        GetNextEnemyData(ref m_CurrEnemyData);
        // The entity is created before the prefab loads, so stats are ready before the visuals
        // appear.
        m_EnemyEntity = new EnemyEntity();
        m_EnemyEntity.Initialize(m_CurrEnemyData);

        var request = Resources.LoadAsync<CharController>("Prefabs/Entity/Monster");
        yield return request;
        CharController prefab = request.asset as CharController;

        m_CharControllers[1] = Instantiate(prefab);
        m_CharControllers[1].transform.SetParent(m_Game.transform);
        // Starts fully transparent so the fade-in below can reveal it.
        m_CharControllers[1].SetColorAlpha(0);
        m_CharHpTexts[1].gameObject.SetActive(true);
        RefreshCharHpTexts();

        yield return StartCoroutine(m_CharControllers[1].FadeInCoroutine());

        Debug.Log("Creating next enemy.. DONE.");
    }

    private IEnumerator EndBattleCoroutine()
    {
        m_StatusText.text = "Exiting Dungeon..";
        yield return new WaitForSeconds(1.5f);

        DestroyEnemyController();

        m_CatEntity.RestoreHp();
        RefreshCharHpTexts();

        // The wave returns to 1, but m_MaxWave and the cat's level, xp and stats carry over to the
        // next run.
        m_Wave = 1;
        RefreshStats();

        m_StatusText.text = string.Empty;
        m_State = State.NotStarted;
        m_DungeonButtonText.text = "Start\nDungeon";

        m_Exiting = false;
        m_BattleCoroutine = null;
        m_CurrEnemyData = m_PrevEnemyData = default(Persistent.EnemyData);
    }

    private IEnumerator StartBattleCoroutine()
    {
        // StartCoroutine runs this method up to its first yield, so m_State is Battle before
        // OnClickDungeonButton returns.
        m_State = State.Battle;
        m_StatusText.text = "Entering Dungeon..";
        m_DungeonButtonText.text = "Exit\nDungeon";
        yield return StartCoroutine(CreateNextEnemyCoroutine());

        yield return new WaitForSeconds(1.5f);

        m_StatusText.text = "Battle..";
        while (true)
        {
            // The enemy strikes first, and a killed cat breaks out at once, skipping the exit
            // check.
            yield return StartCoroutine(m_CharControllers[1].AttackCoroutine());
            int damageAmount = m_EnemyEntity.data.stats.pdmg;
            m_CatEntity.TakeDamage(damageAmount);
            RefreshCharHpTexts();
            CreateDamageText(m_CharControllers[0].transform.position + new Vector3(0.1f, 0.1f, 0), damageAmount);

            if (!m_CatEntity.IsAlive())
            {
                break;
            }
            yield return new WaitForSeconds(1.5f);

            yield return StartCoroutine(m_CharControllers[0].AttackCoroutine());
            damageAmount = m_CatEntity.data.stats.pdmg;
            m_EnemyEntity.TakeDamage(damageAmount);
            RefreshCharHpTexts();
            CreateDamageText(m_CharControllers[1].transform.position + new Vector3(-0.1f, 0.1f, 0), damageAmount);

            if (!m_EnemyEntity.IsAlive())
            {
                // The kill grants the enemy's xp value, which grows by one per wave.
                m_CatEntity.AddXp(m_EnemyEntity.data.stats.xp);

                if (m_CatEntity.wasLeveledUp)
                {
                    SetAddStatPointsEnabled(true);
                    m_StatusText.text = "Level Up!!!";
                    yield return new WaitForSeconds(1.0f);
                }

                yield return StartCoroutine(m_CharControllers[1].FadeOutCoroutine());

                ++m_Wave;
                // The best wave reached is kept across runs.
                if (m_MaxWave < m_Wave)
                {
                    m_MaxWave = m_Wave;
                }
                RefreshStats();

                m_StatusText.text = "Next Wave..";
                yield return new WaitForSeconds(1.5f);

                yield return StartCoroutine(CreateNextEnemyCoroutine());

                RefreshCharHpTexts();
                m_StatusText.text = "Battle..";
                yield return new WaitForSeconds(1.5f);
            }
            else
            {
                yield return new WaitForSeconds(1.5f);
            }

            // Checked after every round, whether or not an enemy was defeated.
            if (m_Exiting)
            {
                break;
            }
        }

        yield return StartCoroutine(EndBattleCoroutine());
        yield break;
    }
}
