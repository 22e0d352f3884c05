/*
 * Scene names and outbound store and social links used across the game.
 */
using UnityEngine;

public static class GardaroConstants {

    public static string MainWorldMap = "MainWorldMap";
    public static string MainWorldMap_EventDemo = "MainWorldMap_EventDemo";
    public static readonly string MainWorldMap_MewGame = "MainWorldMap_MewGame";
    public static readonly string MewGameEnd = "MewGameEnd";

    public static string FacebookURL = "https://www.facebook.com/examplestudiogame";
    public static string TwitterURL = "https://twitter.com/examplestudio";
    public static uint SteamAppId = 0;
    public static uint SteamDemoAppId = 0;
    /// <summary>
    /// Static initializers run in textual order when the class is first initialized. This URL
    /// therefore captures the value SteamAppId has at that moment, and later changes to SteamAppId
    /// do not update it.
    /// </summary>
    public static string SteamStoreURL = string.Format("http://store.steampowered.com/app/{0}", SteamAppId);
    public static uint AppStoreAppId = 0;
    /// <summary>
    /// Like the Steam URL, this takes AppStoreAppId's value once, during static initialization.
    /// </summary>
    public static string AppStoreURL = string.Format("itms-apps://itunes.apple.com/app/id{0}?action=write-review", AppStoreAppId);
    /// <summary>
    /// Reads the running application's identifier once, during static initialization.
    /// </summary>
    public static string GooglePlayURL = string.Format("https://play.google.com/store/apps/details?id={0}", Application.identifier);
    public static string iCloudHelpURL = "https://studio.example/game/use-icloud-sync-saved-game";
    public static ulong RailGameId = 0;
}
