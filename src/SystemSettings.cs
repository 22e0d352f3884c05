/*
 * Holds display, audio and flag preferences, loaded from PlayerPrefs in the constructor and
 * written back by SaveSettings. ApplySettings pushes only resolution and fullscreen to the screen.
 * The key strings are PlayerPrefs names, and four boolean flags share one integer bit field.
 */
using UnityEngine;
using UnityEngine.Events;

public class SystemSettings
{

    public Resolution Resolution;

    public bool IsFullScreen;

    public bool IsPowerSaving;

    public bool IsMusicMuted;

    public bool IsSFXMuted;

    public bool IsFacebookLiked;

    public bool IsFacebookRewardClaimed;

    public bool IsTwitterFollowed;

    public bool IsTwitterRewardClaimed;

    public bool IsPerformanceModeOn;

    public const string Settings = "Gardaro Settings";
    public const string ResolutionWidth = "Screenmanager Resolution Width";
    public const string ResolutionHeight = "Screenmanager Resolution Height";
    public const string WindowMode = "Screenmanager Is Fullscreen mode";
    public const string PowerSaving = "PowerSaving";
    public const string MusicMuted = "MusicMuted";
    public const string SFXMuted = "SFXMuted";
    public const string Flags = "Flags";
    public const string PerformanceMode = "PerformanceMode";
    public const string Language = "Language";

    /// <summary>
    /// The flag bits sit at positions 0, 4, 8 and 12 of the stored Flags int.
    /// </summary>
    public const int FacebookLiked = 1;
    public const int FacebookRewardClaimed = 1 << 4;

    public const int TwitterFollowed = 1 << 8;
    public const int TwitterRewardClaimed = 1 << 12;

    public static readonly string MusicVolumeKey = "MusicVolume";
    public static readonly string SFXVolumeKey = "SFXVolume";
    public float MusicVolume;
    public float SFXVolume;

    
    public SystemSettings ()
    {

        // Only SaveSettings sets the Settings key to 1, so before the first save the current
        // screen resolution and mode are used.
        if (PlayerPrefs.GetInt (Settings) == 1) {
            Resolution = new Resolution ();
            Resolution.width = PlayerPrefs.GetInt (ResolutionWidth);
            Resolution.height = PlayerPrefs.GetInt (ResolutionHeight);
            IsFullScreen = PlayerPrefs.GetInt (WindowMode) == 1;
        } else {
            Resolution = Screen.currentResolution;
            IsFullScreen = Screen.fullScreen;
        }

        // GetInt returns 0 for missing keys, so these default to false.
        IsPowerSaving = PlayerPrefs.GetInt (PowerSaving) == 1;
        IsMusicMuted = PlayerPrefs.GetInt (MusicMuted) == 1;
        IsSFXMuted = PlayerPrefs.GetInt (SFXMuted) == 1;
        IsPerformanceModeOn = PlayerPrefs.GetInt (PerformanceMode) == 1;

        var flags = PlayerPrefs.GetInt (Flags);
        // A stored value of 4097 (1 | 1 << 12) sets the first and last of these four flags and
        // clears the middle two.
        IsFacebookLiked = (flags & FacebookLiked) != 0;
        IsFacebookRewardClaimed = (flags & FacebookRewardClaimed) != 0;
        IsTwitterFollowed = (flags & TwitterFollowed) != 0;
        IsTwitterRewardClaimed = (flags & TwitterRewardClaimed) != 0;



        // Volumes default to 1 when they were never saved.
        MusicVolume = PlayerPrefs.GetFloat(MusicVolumeKey, 1);
        SFXVolume = PlayerPrefs.GetFloat(SFXVolumeKey, 1);
    }

    public void ApplySettings ()
    {
        // Audio, power-saving and performance settings are not applied here.
        Screen.SetResolution (Resolution.width, Resolution.height, IsFullScreen);
    }

    public void SaveSettings ()
    {
        PlayerPrefs.SetInt (Settings, 1);
        PlayerPrefs.SetInt (ResolutionWidth, Resolution.width);
        PlayerPrefs.SetInt (ResolutionHeight, Resolution.height);
        PlayerPrefs.SetInt (WindowMode, IsFullScreen ? 1 : 0);
        PlayerPrefs.SetInt (PowerSaving, IsPowerSaving ? 1 : 0);
        PlayerPrefs.SetInt (MusicMuted, IsMusicMuted ? 1 : 0);
        PlayerPrefs.SetInt (SFXMuted, IsSFXMuted ? 1 : 0);
        PlayerPrefs.SetInt (PerformanceMode, IsPerformanceModeOn ? 1 : 0);
        // Language is saved from the localization manager's current value; the constructor does
        // not read it back.
        PlayerPrefs.SetString (Language, LocalizationManager.instance.currentLanguage);

        PlayerPrefs.SetFloat(MusicVolumeKey, MusicVolume);
        PlayerPrefs.SetFloat(SFXVolumeKey, SFXVolume);


        // Packs the four flags back into one int, matching the bit tests in the constructor.
        int flags = 0;
        if (IsFacebookLiked) {
            flags |= FacebookLiked;
        }
        if (IsFacebookRewardClaimed) {
            flags |= FacebookRewardClaimed;
        }
        if (IsTwitterFollowed) {
            flags |= TwitterFollowed;
        }
        if (IsTwitterRewardClaimed) {
            flags |= TwitterRewardClaimed;
        }
        PlayerPrefs.SetInt (Flags, flags);


        // Writes pending PlayerPrefs changes to storage.
        PlayerPrefs.Save ();
    }
}
