/*
 * Reads and edits the current user's compatibility layer string for one executable path in the
 * registry, adding or removing the DisableNXShowUI flag while keeping any other flags in the
 * value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

// DEP do jogo.
// Formato: HKCU\...\AppCompatFlags\Layers\<caminho do exe> = "~ DisableNXShowUI"
internal static class Dep
{
    private const string LayersKey = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
    private const string Flag = "DisableNXShowUI";

    public static bool IsExcluded(string exePath)
    {
        using (var key = Registry.CurrentUser.OpenSubKey(LayersKey))
        {
            var value = key == null ? null : key.GetValue(exePath) as string;
            // A missing key or value means not excluded; the flag match is case-sensitive.
            return value != null && Flags(value).Contains(Flag);
        }
    }

    public static void SetExcluded(string exePath, bool excluded)
    {
        using (var key = Registry.CurrentUser.CreateSubKey(LayersKey))
        {
            var value = key.GetValue(exePath) as string ?? "";
            var flags = Flags(value);
            // Removing first and re-adding only when excluded leaves the flag exactly once, at the
            // end of the list.
            flags.Remove(Flag);
            if (excluded) flags.Add(Flag);
            // Once no flags remain the value is deleted; otherwise the flags are joined after "~
            // ", so "~ X" with exclusion on becomes "~ X DisableNXShowUI".
            if (flags.Count == 0) key.DeleteValue(exePath, false);
            else key.SetValue(exePath, "~ " + string.Join(" ", flags.ToArray()));
        }
    }

    private static List<string> Flags(string value)
    {
        var list = new List<string>();
        // Splits on spaces and drops the "~" marker and duplicates, keeping first-seen order.
        foreach (var flag in value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            if (flag != "~" && !list.Contains(flag)) list.Add(flag);
        return list;
    }
}
