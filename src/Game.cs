using System;
using System.IO;
using UnityEngine;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;
using Prime31.TouchKit;
using UniRx;
using Rewired;

public class Game : MonoBehaviour
{
  public enum State
  {
    WorldMap,
    Dungeon,
    CustomizeCharacter,
    CoreLoopDemo,
    Max
  };

  #pragma warning disable 0649
  [SerializeField]
  private GameObject m_GuiSystemPrefab;
  [SerializeField]
  private GameObject rewiredPrefab;
  [SerializeField]
  private GuiSystem m_GuiSystem;
  [SerializeField]
  private Camera m_WorldCamera;
  [SerializeField]
  private CameraController m_CameraController;
  [SerializeField]
  private TouchLayerManager m_TouchLayerManager;
  [SerializeField]
  private Player m_Player;
  [SerializeField]
  private Spirit m_Spirit;
  [SerializeField]
  private GameData m_GameData;
  [SerializeField]
  private StaticGameData m_StaticGameData;
  #pragma warning restore

  private State m_State;
  private static GameStream m_GameStream;
  private static Game s_Instance;

  public State state { get { return m_State; } private set { m_State = value; } }
  public GuiSystem guiSystem { get { return m_GuiSystem; } }
  public Camera worldCamera { get { return m_WorldCamera; } }
  public Player player { get { return m_Player; } }
  public GameData gameData { get { return m_GameData; } }
  public StaticGameData staticGameData { get { return m_StaticGameData; } }

  public EnemyManager enemyManager { get; private set; }
  public QuestManager questManager { get; private set; }
  public TownManager townManager { get; private set; }
  public NPCManager npcManager { get; private set; }
  public SkillManager skillManager { get; private set; }
  public ChestManager chestManager { get; private set; }
  public SceneStackManager sceneManager { get; private set; }
  public PlayerEquip playerEquip { get; private set; }
  public EquipmentManager equipmentManager { get; private set; }
  public TouchLayerManager touchManager { get; private set; }
  public AudioManager audioManager { get; private set; }
  public EffectManager effectManager { get; private set; }
  public InputHandler input { get; private set; }
  public SaveManager saveManager { get; private set; }
  public SystemSettings settings { get; private set; }
  public WorldMapManager_v2 worldmapManager { get; private set; }
  public AIBehaviourManager aiManager { get; private set; }
  public MewGameManager mewManager { get; private set; }
  public PlayerManager playerManager { get; private set; }

  public bool IsPaused { get; private set; }

  public static int TargetFPS = 60;

  public float uiScale { get { return _uiScale; } }

  public static GameStream gameStream
  {
    get
    {
      if (m_GameStream == null)
      {
        m_GameStream = new GameStream();
      }
      
      return m_GameStream;
    }
  }
  
  public static Game instance { get { return s_Instance; } }

  private void Awake()
  {   
    if (s_Instance)
    {
      Destroy(gameObject);
      return;
    }
    
    s_Instance = this;
    QualitySettings.vSyncCount = 1;
    
    DG.Tweening.DOTween.Init(false, true, LogBehaviour.Verbose).SetCapacity(400, 30);
    
    enemyManager = GetComponent<EnemyManager>();
    aiManager = GetComponent<AIBehaviourManager>();
    questManager = GetComponent<QuestManager>();
    townManager = GetComponent<TownManager>();
    npcManager = GetComponent<NPCManager>();
    skillManager = GetComponent<SkillManager>();
    chestManager = GetComponent<ChestManager>();
    sceneManager = GetComponent<SceneStackManager>();
    playerEquip = GetComponent<PlayerEquip>();
    equipmentManager = GetComponent<EquipmentManager>();
    touchManager = GetComponentInChildren<TouchLayerManager>();
    audioManager = GetComponentInChildren<AudioManager>();
    effectManager = GetComponent<EffectManager>();

    GameObject rewiredGo = GameObject.Instantiate(rewiredPrefab, this.transform);
    
    input = rewiredGo.GetComponent<InputHandler>();
    saveManager = gameObject.AddComponent<SaveManager>();
    settings = new SystemSettings();
    worldmapManager = GetComponent<WorldMapManager_v2>();
    mewManager = GetComponentInChildren<MewGameManager>();
    playerManager = GetComponent<PlayerManager>();
    
    equipmentManager.LoadData();
    skillManager.LoadSkillData();
    chestManager.LoadData();
    questManager.LoadData();
    
    SpriteLoader.LoadSpriteSheet("Sprites/foreground");
    SpriteLoader.LoadSpriteSheet("Sprites/foreground2");
    SpriteLoader.LoadSpriteSheet("Sprites/ui");
    SpriteLoader.LoadSpriteSheet("Sprites/player");
    SpriteLoader.LoadSpriteSheet("Sprites/ui_undithered");
    
    DontDestroyOnLoad(gameObject);
    
    Initialize();
    
    equipmentManager.Initialize();
    skillManager.Initialize();
    chestManager.Initialize();
    questManager.Initialize();
    saveManager.Initialize();
    
    if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
    {
      gameObject.AddComponent<Chroma>();
    }

#if !AUDIO_MONITOR
    // Hide the cursor by default.
    Cursor.visible = false;
    Cursor.lockState = CursorLockMode.Locked;
#endif
    
    instance.gameData.system.CanOpenMinimap = true;
    instance.gameData.system.CanOpenInventory = true;
    
    UpdateFPS();
    
    Deactivate();

    LogSystemInfo();
  }
  
  private void InitializeCameraSystem()
  {
    m_CameraController.Initialize();
  }
  
  private void InitializeGuiSystem()
  {
    m_GuiSystem = GameObject.Instantiate(m_GuiSystemPrefab).GetComponent<GuiSystem>();
    m_GuiSystem.transform.SetParent(this.transform, false);
    m_GuiSystem.Initialize(this);
  }
  
  private void InitializeTouchSystem()
  {
    TouchKit.instance.enabled = false;

    GameStream gameStream = Game.gameStream;
    gameStream.EventsOfType<SystemEvent>()
      .Where(e => e.type == SystemEvent.EventType.MODAL_WINDOW_OPENED)
      .Subscribe(e => {
        IsPaused = true;
        instance.gameData.system.IsPaused.Value = true;
      });
    gameStream.EventsOfType<SystemEvent>()
      .Where(e => e.type == SystemEvent.EventType.MODAL_WINDOW_CLOSED)
      .Subscribe(e => {
        IsPaused = false;
        instance.gameData.system.IsPaused.Value = false;
      });
    gameStream.EventsOfType<PlayerAction>()
      .Where(a => a.type == PlayerAction.ActionType.OPEN_INVENTORY || a.type == PlayerAction.ActionType.OPEN_MINIMAP)
      .Subscribe(a => {
        IsPaused = true;
        instance.gameData.system.IsAnimationPaused.Value = true;
      });
    gameStream.EventsOfType<PlayerEvent>()
      .Where(a => a.type == PlayerEvent.EventType.OPENED_SKILL_UI || a.type == PlayerEvent.EventType.OPENED_INVENTORY ||
             a.type == PlayerEvent.EventType.OPENED_SYSTEM_MENU || a.type == PlayerEvent.EventType.OPENED_MINIMAP)
      .Subscribe(a => {
        IsPaused = true;
        instance.gameData.system.IsAnimationPaused.Value = true;
        if (a.type == PlayerEvent.EventType.OPENED_SYSTEM_MENU) {
          Time.timeScale = 0;
        }
        if (a.type == PlayerEvent.EventType.OPENED_SYSTEM_MENU || a.type == PlayerEvent.EventType.OPENED_INVENTORY || a.type == PlayerEvent.EventType.OPENED_MINIMAP)
        {
             Application.targetFrameRate = 30;
        }
      });
      gameStream.EventsOfType<PlayerAction>()
      .Where(a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP)
      .Subscribe(a => {
        Application.targetFrameRate = Game.TargetFPS;
      });
    gameStream.EventsOfType<PlayerEvent>()
      .Where(a => a.type == PlayerEvent.EventType.CLOSED_SKILL_UI || a.type == PlayerEvent.EventType.CLOSED_INVENTORY ||
             a.type == PlayerEvent.EventType.CLOSED_SYSTEM_MENU || a.type == PlayerEvent.EventType.CLOSED_MINIMAP)
      .Subscribe(a => {
        IsPaused = false;
        instance.gameData.system.IsAnimationPaused.Value = false;
        if (a.type == PlayerEvent.EventType.CLOSED_SYSTEM_MENU) {
          Time.timeScale = 1;
        }
        Application.targetFrameRate = Game.TargetFPS;
      });
  }
  
  public void Initialize()
  {
    float screenInches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
    screenInches = Mathf.Round(screenInches * 10f) / 10f;
    bool isSmallMobileDevice = screenInches < 7.9f && !Mathf.Approximately(screenInches, 7.9f); //7.9 inch iPads
    
    if(instance.staticGameData.values.cameraForceSmallDevice)
    {
      isSmallMobileDevice = true;
    }
    else if(instance.staticGameData.values.cameraForceLargeDevice)
    {
      isSmallMobileDevice = false;
    }
    
    string model = SystemInfo.deviceModel;
    if(model.Equals("iPhone10,1") || model.Equals("iPhone10,4"))
    {
      isSmallMobileDevice = true;
    }
    else if(model.Equals("iPhone10,2") || model.Equals("iPhone10,5"))
    {
      isSmallMobileDevice = true;
    }
    else if(model.Equals("iPhone10,3") || model.Equals("iPhone10,6"))
    {
      isSmallMobileDevice = true;
    }
    
    instance.gameData.system.IsSmallDevice = isSmallMobileDevice;
    
    GameValues.CameraConfig config = null;
    if (isSmallMobileDevice)
    {
      config = instance.staticGameData.values.smallMobileCamera;
    }
    else
    {
      config = instance.staticGameData.values.pcCamera;
    }
    
    if (config != null)
    {
      UpdateCameraConfig(config);
    }
        
    Application.targetFrameRate = Game.TargetFPS;
    
    worldCamera.opaqueSortMode = UnityEngine.Rendering.OpaqueSortMode.FrontToBack;
    worldCamera.transparencySortMode = TransparencySortMode.Orthographic;
    
    m_Player.Initialize();
    
    InitializeCameraSystem();
    InitializeGuiSystem();
    InitializeTouchSystem();
    
    InitializeErrorHandler();
  }
  
  private float mouseHideTime = 2f;
  private Vector3 lastMousePosition;
  private float mouseMovedTime = 0f;
  
  private void Update()
  {
#if !AUDIO_MONITOR // Don't need to bother about mouse visibility in audio monitor.
    if (instance.input.HasController.Value)
    {
      if (m_CursorEnabled)
      {
        bool didMouseMove = Input.mousePosition != lastMousePosition;
        if (didMouseMove)
        {
          mouseMovedTime = Time.time;
          Cursor.visible = true;
        }
        else if (!didMouseMove && Time.time > (mouseMovedTime + mouseHideTime))
        {
          Cursor.visible = false;
        }
      }
      else
      {
        Cursor.visible = false;
      }
    }
    else if (m_CursorEnabled)
    {
      Cursor.visible = true;
    }
    else
    {
      Cursor.visible = false;
    }
#endif
    lastMousePosition = Input.mousePosition;
    
    if (Debug.isDebugBuild)
    {
      DebugUpdate();
    }
  }

  public void Deactivate()
  {
    worldCamera.enabled = false;
    guiSystem.gameObject.SetActive(false);
    
    player.Hide();
    m_Spirit.gameObject.SetActive(false);
  }
  
  public void Activate()
  {
    worldCamera.enabled = true;
    guiSystem.gameObject.SetActive(true);
    
    player.Show();
    m_Spirit.gameObject.SetActive(true);
  }
  
  // Feature controls Start

  [NonSerialized]
  private FeatureControls m_FeatureControls = FeatureControls.Triggers;

  public FeatureControls featureControls { get { return m_FeatureControls; } }

  public bool HasFeatureControlFlag(FeatureControls feature)
  {
      return (m_FeatureControls & feature) != 0;
  }

  public void DisableFeatureControl(FeatureControls feature)
  {
    m_FeatureControls &= ~feature;
    ShowMetaMarkers(false);
  }

  public void ResetFeatureControl(FeatureControls feature)
  {
    m_FeatureControls |= feature;
    ShowMetaMarkers(true);
  }

  public void ShowMetaMarkers(bool show)
  {
    instance.gameData.system.ShowMetaMarkers.Value = show;
  }

  // Feature controls End
  
  private int m_CursorModCount = 0;
  private bool m_CursorEnabled = false;
  
  public void EnableCursor()
  {
    if (m_CursorModCount == 0)
    {
      m_CursorEnabled = true;
#if !AUDIO_MONITOR 
      Cursor.lockState = CursorLockMode.None;
#endif
    }
    
    ++m_CursorModCount;
  }
  
  public void DisableCursor()
  {
    if (m_CursorModCount > 0)
    {
      --m_CursorModCount;

      if (m_CursorModCount == 0)
      {
        m_CursorEnabled = false;
#if !AUDIO_MONITOR
        Cursor.lockState = CursorLockMode.Locked;
#endif
      }
    }
  }
  
  public void CenterCursor()
  {
#if !AUDIO_MONITOR
    Cursor.lockState = CursorLockMode.Locked;
    Cursor.lockState = CursorLockMode.None;
#endif
  }
  
  public bool IsUnlocked(Unlockables value)
  {
    var unlocks = instance.gameData.player.meta.unlocks;
    return (unlocks.Value & value) != 0;
  }
    
  public void Unlock(Unlockables unlock)
  {
    var unlocks = instance.gameData.player.meta.unlocks;
    unlocks.Value |= unlock;
  }
    
  public void UndoUnlock(Unlockables unlock)
  {
    var unlocks = instance.gameData.player.meta.unlocks;
    if (IsUnlocked(unlock))
    {
      unlocks.Value -= unlock;
    }
  }
  
  public void UnlockMewGame()
  {
    saveManager.UnlockMewGame();
  }

  private float _uiScale = 1f;
  
  public void UpdateFPS()
  {
    TargetFPS = settings.IsPowerSaving ? 30 : 60;
    Application.targetFrameRate = TargetFPS;
  }
  
  public void Reset()
  {
    DG.Tweening.DOTween.KillAll(complete: false);

    instance.gameData.system.GameStarted = false;
    questManager.ResetQuest();

    gameStream.Publish(new SystemEvent() {
      type = SystemEvent.EventType.RESET
    });
  }
  
  public void LateReset(bool ignoreAudioReset = false)
  {
    player.Reset();
    questManager.Reset();
    worldmapManager.Reset();
    enemyManager.Reset();
    aiManager.Reset();
    effectManager.Reset();
    CombatTextSystem.current.Reset();
    if (!ignoreAudioReset) {
      audioManager.LateReset();
    }
    mewManager.LateReset();

    gameStream.Publish(new SystemEvent() {
      type = SystemEvent.EventType.LATE_RESET
    });

    instance.gameData.system.ShowObjectiveTrackers.Value = true;
  }

  // Exception logging

  private bool exceptionHandlerEnabled = false;
  private void InitializeErrorHandler()
  {
    Application.logMessageReceived += ErrorHandler;
    AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
    exceptionHandlerEnabled = true;
  }

  private void ErrorHandler(string logString, string stackTrace, LogType type)
  {
    if( type == LogType.Exception || type == LogType.Error )
    {
      string filename = Path.Combine(Application.persistentDataPath,"error.log");
      FileStream logFile = File.Open(filename, FileMode.Append);
      StreamWriter logWriter = new StreamWriter(logFile);
      logWriter.WriteLine(string.Format("Exception {0} v{1} {2:r}",Application.productName, Application.version, DateTime.Now));
      logWriter.WriteLine("Device Info");
      logWriter.WriteLine(string.Format("Device Name: {0}", SystemInfo.deviceName));
      logWriter.WriteLine(string.Format("Device ID: {0}", SystemInfo.deviceUniqueIdentifier));
      logWriter.WriteLine(string.Format("Device Type: {0}", SystemInfo.deviceType.ToString()));
      logWriter.WriteLine(string.Format("Device Model: {0}", SystemInfo.deviceModel));
      logWriter.WriteLine("OS Info");
      logWriter.WriteLine(SystemInfo.operatingSystem);
      logWriter.WriteLine("Save Dump");
      logWriter.WriteLine(JsonUtility.ToJson(saveManager.GetCurrentSaveObject(), false));

      logWriter.WriteLine(logString);
      logWriter.WriteLine(stackTrace);

      logWriter.Close();
    }
  }

  private void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
  {
    string filename = Path.Combine(Application.persistentDataPath,"error.log");
    FileStream logFile = File.Open(filename, FileMode.Append);
    StreamWriter logWriter = new StreamWriter(logFile);
    logWriter.WriteLine(string.Format("UnhandledException {0} v{1} {2:r}",Application.productName, Application.version, DateTime.Now));
    logWriter.WriteLine("Device Info");
    logWriter.WriteLine(string.Format("Device Name: {0}", SystemInfo.deviceName));
    logWriter.WriteLine(string.Format("Device ID: {0}", SystemInfo.deviceUniqueIdentifier));
    logWriter.WriteLine(string.Format("Device Type: {0}", SystemInfo.deviceType.ToString()));
    logWriter.WriteLine(string.Format("Device Model: {0}", SystemInfo.deviceModel));
    logWriter.WriteLine("OS Info");
    logWriter.WriteLine(SystemInfo.operatingSystem);
    logWriter.WriteLine("Save Dump");
    logWriter.WriteLine(JsonUtility.ToJson(saveManager.GetCurrentSaveObject(), false));
    logWriter.Close();
  }

  private void OnApplicationQuit()
  {
    if (exceptionHandlerEnabled) {
      Application.logMessageReceived -= ErrorHandler;
      AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionHandler;
    }
  }

  private void UpdateCameraConfig(GameValues.CameraConfig config)
  {
    m_WorldCamera.transform.localRotation = Quaternion.Euler(config.rotation);
    m_WorldCamera.fieldOfView = config.fieldOfView;
    ProCamera2D.Instance.OverallOffset = config.offset;
    _uiScale = config.uiScale;
    instance.gameData.system.currentCameraConfig = config;
  }
  
  private void DebugUpdate()
  {
    // unlock all achievements
    if(Input.GetKeyDown(KeyCode.F10))
    {
      Debug.Log("UNLOCK ACHIEVEMENTS NOW");
      for (int i = 0; i < 6; i++)
      {
        GBSocialManager.instance.ReportUIntProgress((AchievementId)i,(uint)achMax[i],(uint)achMax[i]);
      }
      GBSocialManager.instance.UnlockAchievement(AchievementId.MewFurryArmored);
      GBSocialManager.instance.UnlockAchievement(AchievementId.MewLevelOne);
      GBSocialManager.instance.UnlockAchievement(AchievementId.MewNakedCat);
      GBSocialManager.instance.UnlockAchievement(AchievementId.MewNineLives);
      GBSocialManager.instance.UnlockAchievement(AchievementId.MewStrongerEnemies);
      GBSocialManager.instance.UnlockAchievement(AchievementId.MewTheOldMaster);
      
    }
    
    if(Input.GetKeyDown(KeyCode.F10))
    {
      Cheat_GOG();
    }
    
    // reset achievements
    if(Input.GetKeyDown(KeyCode.F12))
    {
      Debug.Log("RESET ACHIEVEMENTS NOW");
      GBSocialManager.instance.ResetAchievements();
    }
  }
  
  private void Cheat_GOG()
  {
      instance.gameData.player.progression.level.Value = 98;
      instance.gameData.player.progression.xp.Value = Formula.ExpToNextLevel(98)-1;
      instance.gameData.player.currency.gold.Value = 999999;
      instance.gameData.player.meta.unlocks.Value |= Unlockables.All;
      
      for (int i = 3; i <= 73; i++)
      {
        instance.equipmentManager.AddEquipment(i,99);
      }
      
      instance.skillManager.CompleteForGOG();
      instance.questManager.CompleteForGOG();
      instance.worldmapManager.CompleteForGOG();
  }
  
  private int[] achMax = { 99, 52, 12, 62, 7, 66, 15 }; 
  
  private void LogSystemInfo()
  {
    string deviceModel = SystemInfo.deviceModel;
    float screenInches = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
    screenInches = Mathf.Round(screenInches * 10f) / 10f;
    string message = "[Gardaro] ==DumpDeviceInfo==\n";
    
    message += "Device Model: " + deviceModel + "\n";
    message += "Device Size inches: " + screenInches + "\n";
    message += "Screen.width: " + Screen.width + "\n";
    message += "Screen.height: " + Screen.height + "\n";
    message += "Screen.dpi: " + Screen.dpi + "\n";
    message += "Screen.safeArea: " + Screen.safeArea + "\n";
    message += "Camera.aspect: " + ProCamera2D.Instance.GameCamera.aspect + "\n";
    message += "Screen.resolutions: " + "\n";
    foreach(var resolution in Screen.resolutions)
      message += string.Format("{0}x{1} ", resolution.width, resolution.height);
    
    Debug.Log(message);
  }
}
