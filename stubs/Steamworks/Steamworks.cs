// Stand-in for Steamworks.NET (Steamworks): no Steam client; stats and achievements kept in memory.
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultInvalidParam = 8 }
    public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None, k_EOverlayToStoreFlag_AddToCart, k_EOverlayToStoreFlag_AddToCartAndShow }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public partial struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public static explicit operator AppId_t(uint value) => new AppId_t(value);
        public static explicit operator uint(AppId_t id) => id.m_AppId;
        public override string ToString() => m_AppId.ToString();
    }

    public partial struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }
        public static explicit operator ulong(CGameID id) => id.m_GameID;
        public override string ToString() => m_GameID.ToString();
    }

    public partial struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public override string ToString() => m_SteamID.ToString();
    }

    public partial struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public partial struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public partial struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public partial struct UserAchievementIconFetched_t
    {
        public int m_nIconHandle;
    }

    public sealed partial class Callback<T>
    {
        static readonly List<Callback<T>> registered = new List<Callback<T>>();
        readonly Action<T> func;

        Callback(Action<T> func) { this.func = func; }

        public static Callback<T> Create(Action<T> func)
        {
            var c = new Callback<T>(func);
            registered.Add(c);
            return c;
        }

        internal static void Post(T value)
        {
            SteamAPI.queue.Add(() => { foreach (var c in registered.ToArray()) c.func(value); });
        }
    }

    public static partial class SteamAPI
    {
        // Only a test's own call sets this; otherwise the game is "not started through Steam" and quits.
        public static bool StartedThroughSteam;
        internal static readonly List<Action> queue = new List<Action>();
        internal static AppId_t appId;
        internal static bool initialized;

        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            appId = unOwnAppID;
            return !StartedThroughSteam;
        }

        /// <summary>
        /// Init always succeeds here, while Steamworks.NET's Init returns false when no Steam
        /// client is running.
        /// </summary>
        public static bool Init() => initialized = true;
        public static void Shutdown() { initialized = false; }

        public static void RunCallbacks()
        {
            var now = queue.ToArray();
            queue.Clear();
            foreach (var a in now) a();
        }
    }

    public static partial class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
    }

    public static partial class Packsize { public static bool Test() => true; }
    public static partial class DllCheck { public static bool Test() => true; }

    public static partial class SteamUtils
    {
        public static AppId_t GetAppID() => SteamAPI.appId;
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) => false;
    }

    public static partial class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(76561197960265729UL);
        public static bool BLoggedOn() => SteamAPI.initialized;
    }

    public static partial class SteamFriends
    {
        public static readonly List<(AppId_t appId, EOverlayToStoreFlag flag)> StoreOverlayRequests = new List<(AppId_t, EOverlayToStoreFlag)>();

        public static string GetPersonaName() => "SteamUser";

        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
            StoreOverlayRequests.Add((nAppID, eFlag));
        }
    }

    public static partial class SteamUserStats
    {
        static readonly Dictionary<string, float> floatStats = new Dictionary<string, float>();
        static readonly Dictionary<string, int> intStats = new Dictionary<string, int>();
        static readonly HashSet<string> achieved = new HashSet<string>();
        static readonly List<string> unstored = new List<string>();

        static ulong GameId => (ulong)new CGameID(SteamAPI.appId);

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.initialized) return false;
            Callback<UserStatsReceived_t>.Post(new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamAPI.initialized) return false;
            Callback<UserStatsStored_t>.Post(new UserStatsStored_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            foreach (var name in unstored)
                Callback<UserAchievementStored_t>.Post(new UserAchievementStored_t { m_nGameID = GameId, m_rgchAchievementName = name });
            unstored.Clear();
            return true;
        }

        /// <summary>
        /// A stat that was never set reads as 0 and still returns true here, while Steam returns
        /// false for a stat the app does not define or before the current stats have been received.
        /// </summary>
        public static bool GetStat(string pchName, out float pData) => floatStats.TryGetValue(pchName, out pData) || true;
        public static bool GetStat(string pchName, out int pData) => intStats.TryGetValue(pchName, out pData) || true;

        public static bool SetStat(string pchName, float fData)
        {
            floatStats[pchName] = fData;
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            intStats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = achieved.Contains(pchName);
            return true;
        }

        /// <summary>
        /// Setting and reading achievements works before RequestCurrentStats here, while Steam
        /// refuses these calls until the stats have been received.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            if (achieved.Add(pchName)) unstored.Add(pchName);
            return true;
        }

        /// <summary>
        /// The display name is the API name itself and any other key gives an empty string here,
        /// while Steam reads these attributes from the app's achievement settings.
        /// </summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey) => pchKey == "name" ? pchName : "";

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            floatStats.Clear();
            intStats.Clear();
            if (bAchievementsToo) { achieved.Clear(); unstored.Clear(); }
            return true;
        }
    }
}
