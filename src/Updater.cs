/*
 * Brings a game folder in line with a server listing of files, each with a SHA-256 hash and size,
 * and can also replace the launcher executable itself. Run fetches the manifest, loads a hash
 * cache keyed by relative path, and collects files that are missing or differ. When the pending
 * data is large, it first tries one zip package and rescans. Whatever is still pending is then
 * fetched by parallel workers through verified temporary files. INI tweaks run last. Progress goes
 * through the Progress callback, and the cache and byte counter are shared across the worker
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

internal class Updater
{
    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool GetDiskFreeSpaceEx(string dir, out ulong freeForUser, out ulong total, out ulong free);

    [DllImport("kernel32", CharSet = CharSet.Unicode)]
    private static extern bool WritePrivateProfileString(string section, string key, string value, string file);

    static Updater()
    {
        // Raises the per-host connection cap so the eight download workers are not throttled by
        // the framework's small default limit.
        ServicePointManager.DefaultConnectionLimit = 32;
        // Turns off the 100-continue handshake, which saves a round trip per request.
        ServicePointManager.Expect100Continue = false;
    }

    /// <summary>
    /// Number of worker threads Download starts; each one claims the next pending entry until none
    /// remain.
    /// </summary>
    private const int DownloadThreads = 8;
    /// <summary>
    /// 300 MiB, or 314,572,800 bytes; pending data at or above this makes Run try the package
    /// first.
    /// </summary>
    private const long PackThreshold = 300L * 1024 * 1024;

    private readonly string baseDir;
    private readonly string baseUrl;
    private readonly string cachePath;
    /// <summary>
    /// Maps a manifest path, compared case-insensitively, to the size, last-write ticks and hash
    /// seen last time, so unchanged files need no rehash; it is persisted in launcher.cache.
    /// </summary>
    private readonly Dictionary<string, CacheItem> cache = new Dictionary<string, CacheItem>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Receives the status text, a percent clamped to 0–100 and a detail string; during Download it
    /// is invoked from worker threads.
    /// </summary>
    public Action<string, int, string> Progress;
    /// <summary>
    /// When set, Run drops the loaded cache so every existing file is hashed again.
    /// </summary>
    public bool FullCheck;
    /// <summary>
    /// Bytes received across all workers, updated with Interlocked; a file's bytes are subtracted
    /// again if that file fails.
    /// </summary>
    private long downloadedBytes;

    public Updater(string baseDir, string baseUrl)
    {
        // The trailing separator keeps the StartsWith check in LocalPath from accepting a sibling
        // folder: with base "C:\Game\", the path "C:\Game2\x" does not match.
        this.baseDir = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        this.baseUrl = baseUrl;
        this.cachePath = Path.Combine(baseDir, "launcher.cache");
    }

    /// <summary>
    /// Sends no-cache so a fresh copy of the list is fetched; any WebException goes to the caller,
    /// which decides whether it is fatal.
    /// </summary>
    public static string DownloadText(string url)
    {
        using (WebClient client = new WebClient())
        {
            client.Encoding = Encoding.UTF8;
            client.Headers[HttpRequestHeader.CacheControl] = "no-cache";
            return client.DownloadString(url);
        }
    }

    /// <summary>
    /// Returns true only when the executable was swapped. A 404 for launcher.txt means no
    /// self-update and gives false; other network errors propagate. The file must have at least two
    /// '|' fields, and only the first, the hash, is used.
    /// </summary>
    public bool UpdateSelf(string exePath)
    {
        string manifest;
        try
        {
            manifest = DownloadText(baseUrl + "launcher.txt").Trim();
        }
        catch (WebException ex)
        {
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response != null && response.StatusCode == HttpStatusCode.NotFound) return false;
            throw;
        }

        string[] parts = manifest.Split('|');
        if (parts.Length < 2) return false;
        string expectedHash = parts[0];

        if (string.Equals(HashFile(exePath), expectedHash, StringComparison.OrdinalIgnoreCase)) return false;

        Report("Atualizando o launcher...", 0, "");

        string tmp = exePath + ".new";
        string backup = exePath + ".old";

        // Downloads beside the running executable, so the current file stays untouched until the
        // copy is verified.
        using (WebClient client = new WebClient()) client.DownloadFile(baseUrl + "launcher/Launcher.exe", tmp);

        if (!string.Equals(HashFile(tmp), expectedHash, StringComparison.OrdinalIgnoreCase))
        {
            File.Delete(tmp);
            throw new Exception("o novo launcher chegou corrompido, tente de novo");
        }

        // File.Move fails when the target exists, so the old backup is removed first. The running
        // executable is then renamed rather than overwritten, and the .old copy is left for
        // CleanupOldLauncher.
        if (File.Exists(backup)) File.Delete(backup);
        File.Move(exePath, backup);
        File.Move(tmp, exePath);
        return true;
    }

    /// <summary>
    /// Best effort: a delete failure is swallowed, and the .old file stays until a later call.
    /// </summary>
    public static void CleanupOldLauncher(string exePath)
    {
        try
        {
            if (File.Exists(exePath + ".old")) File.Delete(exePath + ".old");
        }
        catch { }
    }

    public void Run()
    {
        Report("Buscando lista de arquivos...", 0, "");
        List<Entry> manifest = ParseManifest(DownloadText(baseUrl + "manifest.txt"));
        LoadCache();
        // Clearing after loading means every file is rehashed, and the new hashes are saved in
        // place of the old ones.
        if (FullCheck) cache.Clear();

        long pendingBytes;
        List<Entry> pending = FindPending(manifest, out pendingBytes);

        // Catches fresh installs: for example, 400 entries that are all pending take the package
        // path even below 300 MiB. Manifests of 50 or fewer entries never qualify this way.
        bool nearlyAll = pending.Count == manifest.Count && manifest.Count > 50;
        if (pendingBytes >= PackThreshold || nearlyAll)
        {
            // The rescan verifies what the package extracted; anything it did not bring up to date
            // stays pending. If TryPack returns false, the first scan's list is used as is.
            if (TryPack()) pending = FindPending(manifest, out pendingBytes);
        }

        if (pending.Count > 0) Download(pending, pendingBytes);
        ApplyTweaks();
        Report("Tudo atualizado!", 100, "");
    }

    /// <summary>
    /// Reports every 200 entries, with a percent of i*100/count: entry 200 of 1000 gives 20. An
    /// empty list skips the loop, so there is no division by zero. The cache is saved so that
    /// computed hashes survive even if downloading fails.
    /// </summary>
    private List<Entry> FindPending(List<Entry> entries, out long pendingBytes)
    {
        List<Entry> pending = new List<Entry>();
        pendingBytes = 0;
        for (int i = 0; i < entries.Count; i++)
        {
            Entry entry = entries[i];
            if (i % 200 == 0) Report("Verificando arquivos... (" + i + "/" + entries.Count + ")", i * 100 / entries.Count, "");
            if (!IsUpToDate(entry))
            {
                pending.Add(entry);
                pendingBytes += entry.Size;
            }
        }
        SaveCache();
        return pending;
    }

    /// <summary>
    /// Reads pacote.txt as hash|size and returns false on any problem, so Run falls back to
    /// per-file downloads. The partial file is deleted only on a hash mismatch; after other errors
    /// it stays, and a later run resumes it.
    /// </summary>
    private bool TryPack()
    {
        string[] info;
        try
        {
            info = DownloadText(baseUrl + "pacote.txt").Trim().Split('|');
        }
        catch (WebException)
        {
            return false;
        }

        long size;
        if (info.Length < 2 || !long.TryParse(info[1], out size)) return false;
        string hash = info[0];

        ulong freeForUser, total, free;
        // Needs free space of at least three times the package size, so a 2 GB package needs 6 GB.
        // If the free-space query itself fails, the check is skipped.
        if (GetDiskFreeSpaceEx(baseDir, out freeForUser, out total, out free) && freeForUser < (ulong)(size * 3)) return false;

        string zipPath = Path.Combine(baseDir, "pacote.zip.part");

        try
        {
            DownloadResumable(baseUrl + "pacote.zip", zipPath, size);
            Report("Conferindo o pacote...", 100, "");
            if (!string.Equals(HashFile(zipPath), hash, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(zipPath);
                return false;
            }
            Extract(zipPath);
            File.Delete(zipPath);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Resumes from the length already on disk and restarts when that length exceeds the expected
    /// size. Each loop pass sends a new request from the current offset, so a response that ends
    /// early is followed by another ranged request. Errors propagate to the caller.
    /// </summary>
    private void DownloadResumable(string url, string path, long size)
    {
        long done = File.Exists(path) ? new FileInfo(path).Length : 0;
        if (done > size)
        {
            File.Delete(path);
            done = 0;
        }

        SpeedMeter meter = new SpeedMeter();
        while (done < size)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 20000;
            request.ReadWriteTimeout = 30000;
            if (done > 0) request.AddRange(done);

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // A server that ignores Range sends the whole body with a 200 status, so the
                // offset goes back to zero and the file is recreated instead of appended.
                if (done > 0 && response.StatusCode != HttpStatusCode.PartialContent) done = 0;
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(path, done > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[65536];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        meter.Add(read);
                        // Percent is done*100/size; for example, 150 MiB of 600 MiB gives 25.
                        if (meter.ShouldReport()) Report(string.Format("Baixando o jogo completo ({0:N1} de {1:N1} MB)", done / 1048576.0, size / 1048576.0), (int)(done * 100 / size), meter.Describe(size - done));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Overwrites files from the zip, except that Launcher.exe and Launcher.ini are always skipped
    /// and Settings.ini is written only when absent, so local settings survive. An entry that
    /// resolves outside the base folder makes LocalPath throw, which aborts extraction. The
    /// progress count includes directory entries.
    /// </summary>
    private void Extract(string zipPath)
    {
        using (ZipArchive zip = ZipFile.OpenRead(zipPath))
        {
            int done = 0;
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                done++;
                if (done % 100 == 0) Report("Instalando arquivos... (" + done + "/" + zip.Entries.Count + ")", done * 100 / zip.Entries.Count, "");
                if (entry.FullName.EndsWith("/")) continue;

                Entry target = new Entry();
                target.Path = entry.FullName;
                string dest = LocalPath(target);
                string name = Path.GetFileName(dest);
                if (name.Equals("Launcher.exe", StringComparison.OrdinalIgnoreCase) || name.Equals("Launcher.ini", StringComparison.OrdinalIgnoreCase)) continue;
                if (name.Equals("Settings.ini", StringComparison.OrdinalIgnoreCase) && File.Exists(dest)) continue;

                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                // Clears read-only and similar attributes so that FileMode.Create can overwrite
                // the file.
                if (File.Exists(dest)) File.SetAttributes(dest, FileAttributes.Normal);
                using (Stream input = entry.Open())
                using (FileStream output = new FileStream(dest, FileMode.Create, FileAccess.Write))
                {
                    input.CopyTo(output);
                }
            }
        }
    }

    /// <summary>
    /// Reads lines of the form id|file|section|key|value and writes each key into the named INI
    /// file once. Finished ids are kept in launcher.ajustes. An id is marked done even when its
    /// file does not exist, so it is never retried. If the list cannot be fetched, the step is
    /// skipped.
    /// </summary>
    private void ApplyTweaks()
    {
        string tweaks;
        try
        {
            tweaks = DownloadText(baseUrl + "ajustes.txt");
        }
        catch (WebException) { return; }

        string doneFile = Path.Combine(baseDir, "launcher.ajustes");
        HashSet<string> done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (File.Exists(doneFile)) done.UnionWith(File.ReadAllLines(doneFile));

        bool changed = false;
        foreach (string raw in tweaks.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("//")) continue;
            string[] p = line.Split('|');
            if (p.Length < 5 || done.Contains(p[0])) continue;

            Entry fake = new Entry();
            fake.Path = p[1];
            string file = LocalPath(fake);
            if (File.Exists(file)) WritePrivateProfileString(p[2], p[3], p[4], file);
            done.Add(p[0]);
            changed = true;
        }

        if (changed)
        {
            // If this write fails, the same tweaks are applied again on the next run.
            try { File.WriteAllLines(doneFile, done); }
            catch { }
        }
    }

    /// <summary>
    /// Each line is hash|size|path|flag, and a flag of "keep" means an existing file is never
    /// replaced. Lines with fewer than four fields, or a size that does not parse, abort the whole
    /// run.
    /// </summary>
    private List<Entry> ParseManifest(string text)
    {
        List<Entry> entries = new List<Entry>();
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0) continue;
            string[] p = line.Split('|');
            if (p.Length < 4) throw new Exception("Lista de arquivos do servidor esta invalida.");

            Entry entry = new Entry();
            entry.Hash = p[0];
            entry.Size = long.Parse(p[1]);
            entry.Path = p[2];
            entry.KeepIfExists = p[3] == "keep";
            // Called only for validation, so a path escaping the base folder stops the run before
            // any file is scanned.
            LocalPath(entry);
            entries.Add(entry);
        }
        return entries;
    }

    /// <summary>
    /// Manifest paths use '/' and are converted to the platform separator before being resolved
    /// against the base folder.
    /// </summary>
    private string LocalPath(Entry entry)
    {
        string path = Path.GetFullPath(Path.Combine(baseDir, entry.Path.Replace('/', Path.DirectorySeparatorChar)));
        // Paths that resolve outside baseDir, such as "../x", throw here. The whole run stops
        // rather than skipping the entry.
        if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) throw new Exception("Caminho invalido na lista de arquivos: " + entry.Path);
        return path;
    }

    /// <summary>
    /// Missing files are pending, and keep entries only need to exist. A size mismatch marks a file
    /// pending without hashing it; otherwise the hash, possibly from the cache, decides.
    /// </summary>
    private bool IsUpToDate(Entry entry)
    {
        string local = LocalPath(entry);
        FileInfo info = new FileInfo(local);
        if (!info.Exists) return false;
        if (entry.KeepIfExists) return true;
        if (info.Length != entry.Size) return false;
        return string.Equals(HashCached(entry.Path, info), entry.Hash, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reuses the cached hash only when both the length and the UTC last-write ticks match. Any
    /// other file is hashed again and its entry replaced.
    /// </summary>
    private string HashCached(string relPath, FileInfo info)
    {
        long ticks = info.LastWriteTimeUtc.Ticks;
        CacheItem item;
        if (cache.TryGetValue(relPath, out item) && item.Size == info.Length && item.Ticks == ticks)
        {
            return item.Hash;
        }

        item = new CacheItem();
        item.Size = info.Length;
        item.Ticks = ticks;
        item.Hash = HashFile(info.FullName);
        cache[relPath] = item;
        return item.Hash;
    }

    /// <summary>
    /// Produces uppercase hex without dashes. Callers compare it case-insensitively, and
    /// FileShare.ReadWrite lets it read a file another process holds open for writing.
    /// </summary>
    private static string HashFile(string path)
    {
        using (SHA256 sha = SHA256.Create())
        using (FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536))
        {
            return BitConverter.ToString(sha.ComputeHash(input)).Replace("-", "");
        }
    }

    /// <summary>
    /// Workers claim indices with Interlocked.Increment from -1, so the first claim is 0. After the
    /// first failure, the others finish their current file and then stop claiming. The cache is
    /// saved after all threads join, so completed files are kept before the failure is rethrown.
    /// </summary>
    private void Download(List<Entry> pending, long totalBytes)
    {
        int next = -1;
        int doneFiles = 0;
        Exception failure = null;
        SpeedMeter meter = new SpeedMeter();

        ThreadStart worker = delegate
        {
            while (failure == null)
            {
                int index = Interlocked.Increment(ref next);
                if (index >= pending.Count) return;
                Entry entry = pending[index];
                try
                {
                    DownloadOne(entry, meter);
                }
                catch (Exception ex)
                {
                    failure = new Exception("Falha ao baixar " + entry.Path + ": " + ex.Message, ex);
                    return;
                }
                Interlocked.Increment(ref doneFiles);
                ReportDownload(meter, doneFiles, pending.Count, totalBytes);
            }
        };

        List<Thread> threads = new List<Thread>();
        for (int i = 0; i < DownloadThreads; i++)
        {
            Thread t = new Thread(worker);
            t.IsBackground = true;
            t.Start();
            threads.Add(t);
        }
        foreach (Thread t in threads) t.Join();
        SaveCache();
        if (failure != null) throw failure;
    }

    private void ReportDownload(SpeedMeter meter, int doneFiles, int files, long totalBytes)
    {
        // Throttled by the meter, except that the final file always reports. The byte count is
        // capped at totalBytes, and a zero total shows 100.
        if (!meter.ShouldReport() && doneFiles < files) return;
        long done = Math.Min(Interlocked.Read(ref downloadedBytes), totalBytes);
        int percent = totalBytes > 0 ? (int)(done * 100 / totalBytes) : 100;
        Report(string.Format("Baixando {0}/{1} arquivos ({2:N1} de {3:N1} MB)", doneFiles, files, done / 1048576.0, totalBytes / 1048576.0), percent, meter.Describe(totalBytes - done));
    }

    /// <summary>
    /// Streams into local+".tmp" while hashing, so the file is read only once. The real file is
    /// replaced only after the hash matches. The cache gets the new size and ticks, so the next
    /// scan skips rehashing this file.
    /// </summary>
    private void DownloadOne(Entry entry, SpeedMeter meter)
    {
        string local = LocalPath(entry);
        Directory.CreateDirectory(Path.GetDirectoryName(local));
        string tmp = local + ".tmp";

        StringBuilder url = new StringBuilder(baseUrl + "files/");
        string[] parts = entry.Path.Split('/');
        // Escapes each path segment but keeps the slashes, so "maps/a b.dat" becomes
        // files/maps/a%20b.dat.
        for (int i = 0; i < parts.Length; i++)
        {
            if (i > 0) url.Append('/');
            url.Append(Uri.EscapeDataString(parts[i]));
        }

        string sha;
        long counted = 0;
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.ToString());
            request.Timeout = 20000;
            request.ReadWriteTimeout = 30000;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = new FileStream(tmp, FileMode.Create, FileAccess.Write))
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] buffer = new byte[65536];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    sha256.TransformBlock(buffer, 0, read, null, 0);
                    counted += read;
                    meter.Add(read);
                    Interlocked.Add(ref downloadedBytes, read);
                }
                // A zero-length final block completes the hash over everything passed to
                // TransformBlock.
                sha256.TransformFinalBlock(buffer, 0, 0);
                sha = BitConverter.ToString(sha256.Hash).Replace("-", "");
            }
        }
        catch
        {
            // Takes this file's bytes back out of the shared total, so overall progress does not
            // count a failed transfer.
            Interlocked.Add(ref downloadedBytes, -counted);
            throw;
        }

        if (!string.Equals(sha, entry.Hash, StringComparison.OrdinalIgnoreCase))
        {
            Interlocked.Add(ref downloadedBytes, -counted);
            File.Delete(tmp);
            throw new Exception("arquivo chegou corrompido, tente de novo");
        }

        // File.Move does not overwrite, and a read-only target would block the delete, so the
        // attributes are reset first.
        if (File.Exists(local))
        {
            File.SetAttributes(local, FileAttributes.Normal);
            File.Delete(local);
        }
        File.Move(tmp, local);

        FileInfo info = new FileInfo(local);
        CacheItem item = new CacheItem();
        item.Size = info.Length;
        item.Ticks = info.LastWriteTimeUtc.Ticks;
        item.Hash = sha;
        lock (cache) cache[entry.Path] = item;
    }

    /// <summary>
    /// Reads lines of the form path|size|ticks|hash and skips lines with the wrong field count. A
    /// parse error discards the whole cache, so every file is hashed again.
    /// </summary>
    private void LoadCache()
    {
        if (!File.Exists(cachePath)) return;
        try
        {
            foreach (string line in File.ReadAllLines(cachePath, Encoding.UTF8))
            {
                string[] p = line.Split('|');
                if (p.Length != 4) continue;
                CacheItem item = new CacheItem();
                item.Size = long.Parse(p[1]);
                item.Ticks = long.Parse(p[2]);
                item.Hash = p[3];
                cache[p[0]] = item;
            }
        }
        catch { cache.Clear(); }
    }

    /// <summary>
    /// Copies the entries under the lock that workers use, then writes UTF-8 without a BOM. A write
    /// failure only costs rehashing on the next run.
    /// </summary>
    private void SaveCache()
    {
        List<string> lines = new List<string>();
        lock (cache)
        {
            foreach (KeyValuePair<string, CacheItem> pair in cache)
                lines.Add(pair.Key + "|" + pair.Value.Size + "|" + pair.Value.Ticks + "|" + pair.Value.Hash);
        }
        try { File.WriteAllLines(cachePath, lines.ToArray(), new UTF8Encoding(false)); }
        catch { }
    }

    private void Report(string status, int percent, string detail)
    {
        // Clamps the percent and turns a null detail into an empty string before invoking the
        // handler.
        if (Progress != null) Progress(status, Math.Max(0, Math.Min(100, percent)), detail ?? "");
    }

    private class Entry
    {
        public string Hash, Path;
        public long Size;
        public bool KeepIfExists;
    }

    private class CacheItem
    {
        public string Hash;
        public long Size;
        public long Ticks;
    }

    /// <summary>
    /// Add is lock-free. ShouldReport lets one caller through every 400 ms, rechecking inside the
    /// lock, and the initial -1000 makes the first call succeed. Speed is recomputed over windows
    /// of at least one second and smoothed 70/30: 2 MB/s before and 4 MB/s measured gives 2.6 MB/s.
    /// </summary>
    private class SpeedMeter
    {
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private long bytes;
        private long lastReport = -1000;
        private long windowBytes;
        private long windowStart;
        private double speed;

        public void Add(long n) { Interlocked.Add(ref bytes, n); }

        public bool ShouldReport()
        {
            long now = clock.ElapsedMilliseconds;
            if (now - lastReport < 400) return false;
            lock (this)
            {
                if (now - lastReport < 400) return false;
                lastReport = now;
                long total = Interlocked.Read(ref bytes);
                double elapsed = (now - windowStart) / 1000.0;
                if (elapsed >= 1.0)
                {
                    double instant = (total - windowBytes) / elapsed;
                    speed = speed <= 0 ? instant : speed * 0.7 + instant * 0.3;
                    windowBytes = total;
                    windowStart = now;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns empty text until a speed has been measured, and adds the remaining time only
        /// while bytes remain.
        /// </summary>
        public string Describe(long remainingBytes)
        {
            if (speed <= 0) return "";
            string text = string.Format("{0:N1} MB/s", speed / 1048576.0);
            double seconds = remainingBytes / speed;
            if (remainingBytes > 0) text += " · falta " + FormatTime(seconds);
            return text;
        }

        /// <summary>
        /// 45.7 seconds gives "45 s", and 0.3 seconds is raised to "1 s". 90 seconds rounds up to
        /// "2 min", and 3725 seconds gives "1 h 2 min".
        /// </summary>
        private static string FormatTime(double seconds)
        {
            if (seconds < 60) return Math.Max(1, (int)seconds) + " s";
            if (seconds < 3600) return (int)Math.Ceiling(seconds / 60) + " min";
            return (int)(seconds / 3600) + " h " + (int)((seconds % 3600) / 60) + " min";
        }
    }
}
