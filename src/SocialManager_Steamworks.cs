using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Steamworks;

/// <summary>
/// Integer Steam stat: its API name and the last value read back from Steam.
/// </summary>
[Serializable]
public class UIntProgressStat : ProgressStat {
    public uint progress;
    public UIntProgressStat(string id, uint defaultValue) {
        this.id = id;
        this.progress = defaultValue;
    }
}

/// <summary>
/// Float Steam stat: its API name and the last value read back from Steam.
/// </summary>
[Serializable]
public class FloatProgressStat : ProgressStat {
    public float progress;
    public FloatProgressStat(string id, float defaultValue) {
        this.id = id;
        this.progress = defaultValue;
    }
}

public abstract class ProgressStat {
    public string id;
}

/// <summary>
/// Adapts one Steam achievement to Unity's achievement interfaces. Members with no Steam
/// counterpart here throw NotSupportedException.
/// </summary>
[Serializable]
public class SteamworksAchievement : IAchievement, IAchievementDescription {
    public FloatProgressStat fProgressStat;
    public UIntProgressStat iProgressStat;

    [SerializeField]
    private string mAchievementId;

    [SerializeField]
    private bool mAchieved;

    [SerializeField]
    private string mName;

    /// <summary>
    /// Unlike the other fields, this one is not serialized. It is set only through
    /// percentCompleted.
    /// </summary>
    private double mProgress;

    [SerializeField]
    private string mDescription;

    public SteamworksAchievement(string id, FloatProgressStat fStat, UIntProgressStat iStat) {
        mAchievementId = id;
        this.fProgressStat = fStat;
        this.iProgressStat = iStat;
    }

    #region IAchievement implementation

    public void ReportProgress(Action<bool> callback) {
        throw new NotSupportedException();
    }

    public string id {
        get {
            return mAchievementId;
        }
        set {
            mAchievementId = value;
        }
    }

    public double percentCompleted {
        get {
            return mProgress;
        }
        set {
            mProgress = value;
        }
    }

    public bool completed {
        get {
            return mAchieved;
        }
        set {
            mAchieved = value;
        }
    }

    public bool hidden {
        get {
            throw new NotSupportedException ();
        }
    }

    public DateTime lastReportedDate {
        get { throw new NotSupportedException (); }
    }

    public string title {
        get {
            return mName;
        }
        set {
            mName = value;
        }
    }

    public Texture2D image {
        get { 
            throw new NotSupportedException (); 
        }
    }

    /// <summary>
    /// Shares mDescription with unachievedDescription, so setting either one changes both.
    /// </summary>
    public string achievedDescription {
        get { 
            return mDescription;
        }
        set {
            mDescription = value;
        }
    }

    public string unachievedDescription {
        get { 
            return mDescription; 
        }
        set { 
            mDescription = value;
        }
    }

    /// <summary>
    /// Steam achievements here carry no point value, so this is always 0.
    /// </summary>
    public int points {
        get {
            return 0;
        }
    }
    #endregion

    protected Callback<UserAchievementIconFetched_t> pCallback;

    /// <summary>
    /// The buffer holds one 64x64 RGBA32 image: 64 * 64 * 4 = 16384 bytes.
    /// </summary>
    protected void OnUserAchievementIconFetched(UserAchievementIconFetched_t t) {
        Texture2D retTexture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        byte[] imageBuffer = new byte[64 * 64 * 4];
        
        SteamUtils.GetImageRGBA(t.m_nIconHandle, imageBuffer, 64 * 64 * 4);

        retTexture.LoadImage(imageBuffer);
    }
}

/// <summary>
/// Local user backed by the SteamworksPlatform passed in. Authentication is forwarded to that
/// platform.
/// </summary>
public class SteamworksLocalUser : ILocalUser, IUserProfile {
    private SteamworksPlatform mPlatform;
    private CSteamID mSteamID;

    public SteamworksLocalUser(SteamworksPlatform platform) {
        this.mPlatform = platform;
        // Read once at construction, so id keeps this value even if Steam's logged-on user changes
        // later.
        this.mSteamID = SteamUser.GetSteamID();
    }

    // ILocalUser implementation
    public void Authenticate(Action<bool> callback) {
        mPlatform.Authenticate(this, callback);
    }

    public void Authenticate(Action<bool, string> callback) {
        mPlatform.Authenticate(this, callback);
    }

    public void LoadFriends(Action<bool> callback) {
        throw new NotSupportedException();
    }

    public IUserProfile[] friends {
        get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// True exactly when SteamAPI.Init succeeded in the platform singleton. Nothing else is
    /// checked.
    /// </summary>
    public bool authenticated {
        get { 
            return SteamworksPlatform.Initialized;
        }
    }

    public bool underage {
        get { throw new NotSupportedException(); }
    }

    // IUserProfile implementation
    public string userName {
        get { return SteamFriends.GetPersonaName(); }
    }

    public string id {
        get { return mSteamID.ToString(); }
    }

    public bool isFriend {
        get { throw new NotSupportedException(); }
    }

    public UserState state {
        get { throw new NotSupportedException(); }
    }

    public Texture2D image {
        get { throw new NotSupportedException(); }
    }

}

/// <summary>
/// Singleton that owns the SteamAPI lifetime. It initializes in Awake, pumps callbacks and sends
/// pending stats in Update, and shuts down in OnDestroy.
/// </summary>
[DisallowMultipleComponent]
public class SteamworksPlatform : MonoBehaviour, ISocialPlatform {
    // Handle initializing and shutting down async SteamAPI code.

    private static SteamworksPlatform s_instance = null;

    /// <summary>
    /// Static so it survives the instance being destroyed. It blocks a second Init in the same
    /// process.
    /// </summary>
    private static bool s_EverInitialized = false;

    private bool m_bInitialized = false;



    private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
    private CGameID m_GameID;

    private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText) {
        Debug.LogWarning(pchDebugText);
    }

    private bool m_bRequestedStats;
    private bool m_bStatsValid;
    private bool m_bStoreStats;



    /// <summary>
    /// AddComponent runs Awake immediately, and Awake assigns s_instance, so the next access
    /// returns the same object. As a result, the first use of any static member here may start
    /// Steam.
    /// </summary>
    private static SteamworksPlatform Instance {
        get {
            if (s_instance == null) {
                return new GameObject("SteamworksPlatform").AddComponent<SteamworksPlatform>();
            } else {
                return s_instance;
            }
        }
    }

    public static bool Initialized {
        get {
            return Instance.m_bInitialized;
        }
    }

    /// <summary>
    /// Builds one slot per achIds entry. Empty ids leave a null slot, which every lookup skips.
    /// Stats are read at the same index, so both stat arrays must be at least as long as achIds.
    /// </summary>
    public static void Activate(ref string[] achIds, ref FloatProgressStat[] fProgressStats, ref UIntProgressStat[] iProgressStats) {
        Social.Active = Instance;
        Instance.mAchievements = new SteamworksAchievement[achIds.Length];
        for (var i = 0; i < achIds.Length; i++)
        {
            if (string.IsNullOrEmpty(achIds[i]))
            {
                Instance.mAchievements[i] = null;
                continue;
            }

            SteamworksAchievement sAch = new SteamworksAchievement(achIds[i], fProgressStats[i], iProgressStats[i]);
            Instance.mAchievements[i] = sAch;
        }

        Instance.mLocalUser = new SteamworksLocalUser(Instance);
    }

    #region MonoBehaviour Event Handlers

    private void Awake() {
        // 1. Check if an instance of this object is already assigned to the singleton instance
        if (s_instance != null) {
            Destroy(this.gameObject);
            return;
        }
        s_instance = this;

        if (s_EverInitialized) {
            // This is almost always an error.
            // The most common case of this happening is when SteamAPI.Init() succeeds,
            // your game cross into a new scene, the SteamManager gets destroyed and then recreated,
            // This will call SteamManager.Awake again, which will then call SteamAPI.Init() again this will fail since you can't double initialize the steam API.
            // Unity does not guarentee the order that MonoBehaviours will be woken up. In this specific case with the SteamManager, your Awake() function may be called
            // before the SteamManager's, so it is not yet initialized.
            // You should use DontDestroyOnLoad() on the SteamManager the first time it is woken up to avoid this.
            throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
        }

        // * Inside your code where you want to initialize Steamworks.Net, you should use:
        // * DontDestroyOnLoad(gameObject) if you don't destroy it, or if you have multiple scenes and you're loading different scenes
        // * to keep the GameObject persistent so Steam functionality can happen asynchronously (i.e. leaderboard handling etc).
        DontDestroyOnLoad(this.gameObject);

        if (!Packsize.Test()) {
            Debug.LogError(
                "[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.",
                this);
        }

        if (!DllCheck.Test()) {
            Debug.LogError(
                "[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.",
                this);
        }

        try {
            // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
            // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
            if (SteamAPI.RestartAppIfNecessary((AppId_t)GardaroConstants.SteamAppId)) {
                Application.Quit();
                return;
            }
        } catch (DllNotFoundException e) { // We catch this exception here, as it will be the first occurence of it.
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
            Application.Quit();
            return;
        }
        
        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        // Valve's documentation for this is located here:
        // https://partner.steamgames.com/documentation/bootstrap_error
        // If you're running on Linux/Mac OS X and using the Editor, please ensure you have Steam is running, and you are running the editor from the same OS shell context!
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized) {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
            return; // Set a breakpoint here to see why SteamAPI_Init() could have failed.
        }

        // Store current instance as ever initalized
        s_EverInitialized = true;
    }

    /// <summary>
    /// Runs right after Awake when the component is added. If Init failed it returns early, so no
    /// Steam callbacks are registered.
    /// </summary>
    private void OnEnable() {
        Debug.Log("SteamworksPlatform - OnEnable");
        if (s_instance == null) {
            s_instance = this;
        }

        if (!m_bInitialized) {
            return;
        }

        // Set up our callback to recieve warning messages from Steam.
        // You must launch with "-debug_steamapi" in the launch args to recieve warnings.
        if (m_SteamAPIWarningMessageHook == null) {
            // Set our debug warning hook up for this session.
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
        }

        m_GameID = new CGameID(SteamUtils.GetAppID());

        // Callbacks are recreated on every enable. Resetting the two flags below makes Update
        // request stats again and hold StoreStats until fresh stats arrive.
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);

        m_bRequestedStats = false;
        m_bStatsValid = false;
    }

    // OnDestroy is called when the SteamManager game object gets destroyed. 
    private void OnDestroy() {
        // Only the owning instance shuts Steam down, so destroyed duplicates leave the session
        // intact.
        if (s_instance != this) {
            return;
        }

        s_instance = null;

        if (!m_bInitialized) {
            return;
        }

        SteamAPI.Shutdown();
    }

    #endregion

    /// <summary>
    /// StoreStats waits until m_bStatsValid is set. A pending store stays flagged until StoreStats
    /// returns true, so a failed store is retried every frame.
    /// </summary>
    private void Update() {

        // Run Steam client callbacks
        if (!m_bInitialized) {
            return;
        }

        SteamAPI.RunCallbacks();

        if (!m_bRequestedStats) {
            // Is Steam loaded? If not we can't get stats.
            if (!Initialized) {
                m_bRequestedStats = true;
                return;
            }
            // Is the user logged on? If not we can't get stats.
            if (!SteamUser.BLoggedOn()) {
                return;
            }

            // Request user's stats.
            bool bSuccess = SteamUserStats.RequestCurrentStats();
            // This function should only return false if we weren't logged in, and we already checked that.
            // But handle it being false again anyway, just ask again later.
            m_bRequestedStats = bSuccess;
        }

        if (!m_bStatsValid) {
            return;
        }

        if (m_bStoreStats) {
            // Store stats
            bool bSuccess = SteamUserStats.StoreStats();
            m_bStoreStats = !bSuccess;
        }
    }

    // * achId - achievement API name, not pretty title/name
    public static void ReportProgress(string achId, double progress) {
        if (!Instance.m_bInitialized) {
            return;
        }

        SteamworksAchievement ach = null;
        for (var i = 0; i < Instance.mAchievements.Length; i++)
        {
            ach = Instance.mAchievements[i];
            if (ach != null && ach.id == achId)
            {
                break;
            }
            ach = null;
        }

        if (ach == null || ach.fProgressStat == null) {
            return;
        }

        SteamUserStats.SetStat(ach.fProgressStat.id, (float)progress);
        
        Instance.m_bStoreStats = true;
    }

    /// <summary>
    /// Same lookup as ReportProgress, but it writes the integer stat. max is not used here.
    /// </summary>
    public static void ReportUIntProgress(string achId, uint progress, uint max) {
        if (!Instance.m_bInitialized) {
            return;
        }

        SteamworksAchievement ach = null;
        for (var i = 0; i < Instance.mAchievements.Length; i++)
        {
            ach = Instance.mAchievements[i];
            if (ach != null && ach.id == achId)
            {
                break;
            }
            ach = null;
        }

        if (ach == null || ach.iProgressStat == null) {
            return;
        }

        // The cast to int turns values above int.MaxValue negative.
        SteamUserStats.SetStat(ach.iProgressStat.id, (int)progress);

        Instance.m_bStoreStats = true;
    }

    public static void UnlockAchievement(string achId) {
        if (!Instance.m_bInitialized) {
            return;
        }

        // The id goes to Steam without a lookup. The store is deferred to Update, as for stats.
        SteamUserStats.SetAchievement(achId);

        Instance.m_bStoreStats = true;
    }

    #region ISocialPlatform implementation

    public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) {
        throw new NotSupportedException();
    }

    public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
        throw new NotSupportedException();
    }

    public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) {
        throw new NotSupportedException();
    }

    protected Action<IAchievement[]> achievementsLoadedCallback;

    /// <summary>
    /// Results come back through the UserStatsReceived callback, which OnUserStatsReceived handles.
    /// </summary>
    public void LoadAchievements(Action<IAchievement[]> callback) {
        achievementsLoadedCallback = callback;
        SteamUserStats.RequestCurrentStats();
    }

    public IAchievement CreateAchievement() {
        throw new NotSupportedException();
    }

    public void ReportScore(long score, string board, Action<bool> callback) {
        throw new NotSupportedException();
    }

    public void LoadScores(string leaderboardID, Action<IScore[]> callback) {
        throw new NotSupportedException();
    }

    public ILeaderboard CreateLeaderboard() {
        throw new NotSupportedException();
    }

    public void ShowAchievementsUI() {
        throw new NotSupportedException();
    }

    public void ShowLeaderboardUI() {
        throw new NotSupportedException();
    }
    #endregion

    #region ILocalUser implementation

    /// <summary>
    /// Answers synchronously with the result of Init. The user argument is ignored.
    /// </summary>
    public void Authenticate(ILocalUser user, Action<bool> callback) {

        if (m_bInitialized) {
            callback(true);
        } else {
            callback(false);
        }
    }

    public void Authenticate(ILocalUser user, Action<bool, string> callback) {
        throw new NotSupportedException();
    }

    public void LoadFriends(ILocalUser user, Action<bool> callback) {
        throw new NotSupportedException();
    }

    public void LoadScores(ILeaderboard board, Action<bool> callback) {
        throw new NotSupportedException();
    }

    public bool GetLoading(ILeaderboard board) {
        throw new NotSupportedException();
    }
    #endregion

    private SteamworksLocalUser mLocalUser;

    public ILocalUser localUser {
        get {
            return mLocalUser;
        }
    }

    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserStatsStored_t> m_UserStatsStored;

    [SerializeField]
    private SteamworksAchievement[] mAchievements;
    private int[] mMaxProgresses;

    /// <summary>
    /// For each non-null achievement, reloads completion, title, description and stat values from
    /// Steam. An achievement that Steam rejects is logged and keeps its previous values.
    /// </summary>
    private void OnUserStatsReceived(UserStatsReceived_t pCallback) {
        if (!Initialized) {
            return;
        }

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                Debug.Log("Received stats and achievements from Steam\n");
                // From this point Update may send pending stat writes.
                m_bStatsValid = true;

                // load achievements
                for (int iachievement = 0; iachievement < mAchievements.Length; iachievement++) 
                {
                    SteamworksAchievement ach = mAchievements[iachievement];

                    if (ach == null)
                    {
                        continue;
                    }

                    bool ret = false;

                    // load achievement's state just in case
                    bool pbAchieved = false;
                    ret = SteamUserStats.GetAchievement(ach.id, out pbAchieved);
                    if (ret)
                    {
                        ach.completed = pbAchieved;
                        ach.title = SteamUserStats.GetAchievementDisplayAttribute(ach.id, "name");
                        ach.achievedDescription = ach.unachievedDescription = SteamUserStats.GetAchievementDisplayAttribute(ach.id, "desc");

                        if (ach.fProgressStat != null)
                        {
                            // Get float stat progress only if its set, need to handle null pointer
                            float progress;
                            SteamUserStats.GetStat(ach.fProgressStat.id, out progress);
                            ach.fProgressStat.progress = progress;
                        }

                        if (ach.iProgressStat != null)
                        {
                            // Get int stat progress only if it's set, need to handle null pointer
                            int progress;
                            SteamUserStats.GetStat(ach.iProgressStat.id, out progress);
                            ach.iProgressStat.progress = (uint)progress;
                        }
                    }
                    else
                    {
                        Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + ach.id + "\nIs it registered in the Steam Partner site?");
                    }
                }
            }
            else
            {
                Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    /// <summary>
    /// After a successful store, stats are re-read through a synthesized OK result so the cached
    /// values match Steam.
    /// </summary>
    private void OnUserStatsStored(UserStatsStored_t pCallback) {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID) {
            if (EResult.k_EResultOK == pCallback.m_eResult) {
                UserStatsReceived_t pNew = new UserStatsReceived_t();
                pNew.m_eResult = EResult.k_EResultOK;
                pNew.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(pNew);
            } else if (EResult.k_EResultInvalidParam == pCallback.m_eResult) {
                Debug.Log("StoreStats - some failed to validate");
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                UserStatsReceived_t pNew = new UserStatsReceived_t();
                pNew.m_eResult = EResult.k_EResultOK;
                pNew.m_nGameID = (ulong)m_GameID;
                OnUserStatsReceived(pNew);
            } else {
                Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
            }
        }
    }

    protected Callback<UserAchievementStored_t> m_UserAchievementStored;

    private void OnAchievementStored(UserAchievementStored_t pCallback) {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)m_GameID == pCallback.m_nGameID) {
            // A max progress of 0 marks an unlock notice rather than a progress update.
            if (0 == pCallback.m_nMaxProgress) {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
            } else {
                Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

    /// <summary>
    /// ResetAllStats(true) also clears achievements. The re-request lets OnUserStatsReceived
    /// refresh the cached copies.
    /// </summary>
    public static void DebugReset() {
        Debug.Log("SteamworksPlatform - reset stats and achievements");
        bool bRet = SteamUserStats.ResetAllStats(true);

        if(bRet)
        {
            SteamUserStats.RequestCurrentStats();
        }
    }
}
