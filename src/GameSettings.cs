/*
 * Holds the game's display, sound and language options, stored as DWORD and string values under a
 * per-user registry key. Load starts from the field defaults and overrides each value it finds,
 * and Save writes every field back.
 */
using System;
using Microsoft.Win32;

// HKCU\Software\Webzen\Mu\Config
internal class GameSettings
{
    /// <summary>
    /// Resolution stores an index into this array, not the text; Load clamps it to 0..8.
    /// </summary>
    public static readonly string[] Resolutions =
    {
        "640x480", "800x600", "1024x768", "1280x1024", "1366x768",
        "1440x900", "1600x900", "1680x1050", "1920x1080"
    };
    /// <summary>
    /// LanguageCodes and LanguageNames are parallel arrays: the code at an index is what goes to
    /// the registry, and the name at the same index is for display.
    /// </summary>
    public static readonly string[] LanguageCodes = { "Por", "Eng", "Spn" };
    public static readonly string[] LanguageNames = { "Portugues", "English", "Espanol" };

    private const string KeyPath = @"Software\Webzen\Mu\Config";

    public int Resolution = 2;       // 1024x768
    public bool WindowMode = true;
    public bool Sound = true;
    public bool Music = true;
    public int Volume = 5;
    public string Language = "Por";

    public static GameSettings Load()
    {
        var settings = new GameSettings();
        using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
        {
            // A missing key leaves every default in place.
            if (key == null) return settings;
            settings.Resolution = Clamp(ReadInt(key, "Resolution", settings.Resolution), 0, Resolutions.Length - 1);
            // Booleans default to on when absent, and any non-zero stored number counts as on.
            settings.WindowMode = ReadInt(key, "WindowMode", 1) != 0;
            settings.Sound = ReadInt(key, "SoundOnOff", 1) != 0;
            settings.Music = ReadInt(key, "MusicOnOff", 1) != 0;
            settings.Volume = Clamp(ReadInt(key, "VolumeLevel", settings.Volume), 0, 10);
            var lang = key.GetValue("LangSelection") as string;
            // The stored language is taken as-is, without checking it against LanguageCodes; an
            // empty or missing value keeps the default.
            if (!string.IsNullOrEmpty(lang)) settings.Language = lang;
        }
        return settings;
    }

    public void Save()
    {
        using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
        {
            key.SetValue("Resolution", Resolution, RegistryValueKind.DWord);
            key.SetValue("WindowMode", WindowMode ? 1 : 0, RegistryValueKind.DWord);
            key.SetValue("SoundOnOff", Sound ? 1 : 0, RegistryValueKind.DWord);
            key.SetValue("MusicOnOff", Music ? 1 : 0, RegistryValueKind.DWord);
            key.SetValue("VolumeLevel", Volume, RegistryValueKind.DWord);
            key.SetValue("LangSelection", Language, RegistryValueKind.String);
        }
    }

    private static int ReadInt(RegistryKey key, string name, int fallback)
    {
        var value = key.GetValue(name);
        // Only values stored as DWORD come back as int; strings or other kinds fall back to the
        // default.
        return value is int ? (int)value : fallback;
    }

    private static int Clamp(int value, int min, int max)
    {
        return value < min ? min : (value > max ? max : value);
    }
}
