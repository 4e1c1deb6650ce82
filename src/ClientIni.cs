/*
 * Reads and writes single values in an INI-style file using the system ANSI code page. It scans
 * line by line for "[section]" headers and "key = value" entries, matching section and key names
 * case-insensitively. Get returns the first match's value, with quotes and any trailing ";"
 * comment removed. Set rewrites the first matching line in place or adds the entry, then writes
 * the whole file back.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

// Settings.ini do cliente, lido e gravado em ANSI (Encoding.Default).
internal static class ClientIni
{
    /// <summary>
    /// Login user filled in where Settings.ini names none.
    /// </summary>
    public const string DefaultUser = "john doe";

    public static string Get(string path, string section, string key)
    {
        // A missing file, a missing section and a missing key all yield null, so callers can't
        // tell them apart.
        if (!File.Exists(path)) return null;
        string current = null;
        foreach (var line in File.ReadAllLines(path, Ansi))
        {
            var m = Regex.Match(line, @"^\s*\[(.+?)\]");
            if (m.Success) { current = m.Groups[1].Value; continue; }
            if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase)) continue;
            // The lazy capture stops before optional whitespace and a ";" comment, so "Key = 5 ;
            // note" yields "5"; a semicolon inside the value also cuts it off there.
            m = Regex.Match(line, @"^\s*" + Regex.Escape(key) + @"\s*=\s*(.*?)\s*(;.*)?$", RegexOptions.IgnoreCase);
            if (m.Success) return m.Groups[1].Value.Trim().Trim('"').Trim();
        }
        return null;
    }

    // Altera a chave na secao; se nao existir, insere no fim da secao ou cria a secao no fim do arquivo
    public static void Set(string path, string section, string key, string value)
    {
        var lines = new System.Collections.Generic.List<string>(
            File.Exists(path) ? File.ReadAllLines(path, Ansi) : new string[0]);
        string current = null;
        int appendAt = -1;
        for (int i = 0; i < lines.Count; i++)
        {
            var m = Regex.Match(lines[i], @"^\s*\[(.+?)\]");
            if (m.Success)
            {
                // Reaching the next header after the target section ends the scan, so a later
                // repeat of the same section is never searched.
                if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase)) break;
                current = m.Groups[1].Value;
                if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase)) appendAt = i + 1;
                continue;
            }
            if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase)) continue;
            // appendAt tracks the line after the section's last non-blank line, so a new key goes
            // in before any blank separator lines.
            if (lines[i].Trim().Length > 0) appendAt = i + 1;
            m = Regex.Match(lines[i], @"^(\s*" + Regex.Escape(key) + @"\s*=\s*)(.*?)(\s*;.*)?$", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // Keeps the original indentation, the spacing around "=" and any trailing comment,
                // replacing only the value text.
                lines[i] = m.Groups[1].Value + value + m.Groups[3].Value;
                File.WriteAllLines(path, lines.ToArray(), Ansi);
                return;
            }
        }
        // With no matching section, a blank line, the header and the entry are appended at the end
        // of the file; for a new file this leaves an empty first line.
        if (appendAt < 0) { lines.Add(""); lines.Add("[" + section + "]"); lines.Add(key + " = " + value); }
        else lines.Insert(appendAt, key + " = " + value);
        File.WriteAllLines(path, lines.ToArray(), Ansi);
    }

    private static readonly Encoding Ansi = Encoding.Default;
}
