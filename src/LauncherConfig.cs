/*
 * Loads launcher settings from a plain key=value text file. It resets certain outdated values to
 * defaults and rewrites the file when it does. It picks an update server by probing the configured
 * address first, then the built-in fallbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

internal class LauncherConfig
{
    public const string DefaultUpdateUrl = "https://update.calroria.example/";

    /// <summary>
    /// Load ensures this ends in "/", since ResolveUpdateUrl appends "manifest.txt" directly.
    /// </summary>
    public string UpdateUrl = DefaultUpdateUrl;  // http://host:porta/
    public string GameExe = "Main.exe";          // executavel do jogo, na mesma pasta
    public string Title = "CalroRia";
    public string SiteUrl = "https://calroria.example/";

    private static readonly string[] Fallbacks =
    {
        DefaultUpdateUrl,
        "http://jogo.calroria.example:8090/"
    };

    public static LauncherConfig Load(string path)
    {
        var config = new LauncherConfig();
        var stale = false;
        if (File.Exists(path))
        {
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');
                // Lines starting with ";" and lines without "=" are skipped, and unknown keys are
                // ignored.
                if (line.StartsWith(";") || eq < 0) continue;
                // The split is at the first "=" and the key is compared lower-case, so
                // "UPDATEURL=" matches and a value may itself contain "=".
                var key = line.Substring(0, eq).Trim().ToLowerInvariant();
                var value = line.Substring(eq + 1).Trim().Trim('"');
                if (key == "updateurl") config.UpdateUrl = value;
                else if (key == "gameexe") config.GameExe = value;
                else if (key == "title") config.Title = value;
                else if (key == "siteurl") config.SiteUrl = value;
            }
            // An update address containing one particular host name, or a title equal to one old
            // value, is reset to its default; stale then triggers a rewrite, and both checks run
            // only when the file exists.
            if (config.UpdateUrl.IndexOf("duckdns.org", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                config.UpdateUrl = DefaultUpdateUrl;
                stale = true;
            }
            if (config.Title == "LorlaRex")
            {
                config.Title = "CalroRia";
                stale = true;
            }
        }
        // The slash is added before Save, so the rewritten file holds the normalised address.
        if (!config.UpdateUrl.EndsWith("/")) config.UpdateUrl += "/";
        if (stale) config.Save(path);
        return config;
    }

    // Grava a configuracao corrigida, para as proximas execucoes.
    private void Save(string path)
    {
        try
        {
            // Writes only UpdateUrl, GameExe and Title with their comments; any write failure,
            // such as a read-only folder, is ignored.
            File.WriteAllText(path,
                "; Endereco das atualizacoes (hospedagem do CalroRia)\r\n" +
                "UpdateUrl = " + UpdateUrl + "\r\n" +
                "; Executavel do jogo, na mesma pasta do launcher\r\n" +
                "GameExe = " + GameExe + "\r\n" +
                "; Nome que aparece na janela\r\n" +
                "Title = " + Title + "\r\n");
        }
        catch { }
    }

    // Se o endereco configurado nao responder, tenta os enderecos conhecidos como plano B.
    public string ResolveUpdateUrl()
    {
        // The configured address goes first, then each fallback not already listed, giving at most
        // three candidates tried in order.
        var candidates = new List<string> { UpdateUrl };
        foreach (var fb in Fallbacks)
            if (!candidates.Contains(fb)) candidates.Add(fb);

        foreach (var url in candidates)
        {
            try
            {
                // A HEAD request checks that manifest.txt is there without downloading it; error
                // statuses throw from GetResponse and the catch moves on to the next candidate.
                var request = (HttpWebRequest)WebRequest.Create(url + "manifest.txt");
                request.Method = "HEAD";
                // Each attempt waits up to 8 seconds, so missing every candidate can take about 24
                // seconds.
                request.Timeout = 8000;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK) return url;
                }
            }
            catch { }
        }
        // If no candidate answers with 200, the configured address is returned unchanged.
        return UpdateUrl;
    }
}
