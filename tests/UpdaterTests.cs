/*
 * Runs the Updater end to end against a local Site that serves a manifest, per-file downloads, an
 * optional zip package, ini tweaks and a launcher copy, using a TempDir as the game folder. Each
 * test checks which paths the site was asked for, what ends up on disk, and the launcher.cache and
 * launcher.ajustes files the updater leaves behind. Several tests run the updater twice in a row,
 * so the second run depends on state the first one wrote. The last test drives MainForm through
 * the Gui helpers.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

public class UpdaterTests {
	/// <summary>
	/// Hashes the UTF-8 bytes through Site.Hash, so manifest and package lines built by hand match
	/// what the updater computes for the same text.
	/// </summary>
	static string Hash(string text) { return Site.Hash(Encoding.UTF8.GetBytes(text)); }

	/// <summary>
	/// Writes a game file with one fixed write time, so a changed file of the same size looks
	/// unchanged to the cache and only a rehash tells the difference.
	/// </summary>
	static void Write(TempDir game, string name, string text) {
		File.SetLastWriteTimeUtc(game.File(name, text), new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc));
	}

	[Fact]
	public void RunFetchesMissingAndChangedFilesAndLeavesKeepFilesAlone() {
		using (Site site = new Site())
		using (TempDir game = new TempDir()) {
			site.Add("Main.exe", "game");
			site.Add("Data/my map.bmd", "map");
			site.Add("Data/changed.txt", "new text");
			site.Add("Settings.ini", "server", true);
			site.Publish();
			game.File("Data/changed.txt", "old text");
			game.File("Settings.ini", "mine");

			string status = null;
			int percent = -1;
			Updater updater = new Updater(game.Path, site.Url);
			// Each report overwrites the captured values, so after Run they hold the last report:
			// the final status text and 100.
			updater.Progress = delegate(string text, int p, string detail) { status = text; percent = p; };
			updater.Run();
			Assert.Equal("Tudo atualizado!", status);
			Assert.Equal(100, percent);
			Assert.Equal("game", game.Read("Main.exe"));
			Assert.Equal("map", game.Read("Data/my map.bmd"));
			Assert.Equal("new text", game.Read("Data/changed.txt"));
			Assert.Equal("mine", game.Read("Settings.ini"));
			Assert.False(site.Requested("/files/Settings.ini"));
			Assert.Contains("Data/my map.bmd|3|", game.Read("launcher.cache"));

			site.Requests.Clear();
			new Updater(game.Path, site.Url).Run();
			Assert.DoesNotContain(site.Requests, r => r.StartsWith("/files/"));
		}
	}

	[Fact]
	public void FullCheckRehashesWhatTheCacheVouchesFor() {
		using (Site site = new Site())
		using (TempDir game = new TempDir()) {
			site.Add("a.txt", "aaaa");
			site.Publish();
			Write(game, "a.txt", "aaaa");
			new Updater(game.Path, site.Url).Run();
			Write(game, "a.txt", "bbbb");
			new Updater(game.Path, site.Url).Run();
			Assert.Equal("bbbb", game.Read("a.txt"));
			new Updater(game.Path, site.Url) { FullCheck = true }.Run();
			Assert.Equal("aaaa", game.Read("a.txt"));
		}
	}

	[Fact]
	public void ABadManifestStopsTheRun() {
		using (Site site = new Site())
		using (TempDir game = new TempDir()) {
			// The escaping path comes second, yet ok.txt is never written, so the whole manifest
			// is checked before any file is fetched.
			site.Root.File("manifest.txt", Hash("x") + "|1|ok.txt|\n" + Hash("x") + "|1|../outside.txt|\n");
			site.Root.File("files/ok.txt", "x");
			Exception e = Assert.Throws<Exception>(() => new Updater(game.Path, site.Url).Run());
			Assert.Equal("Caminho invalido na lista de arquivos: ../outside.txt", e.Message);
			Assert.False(File.Exists(Path.Combine(game.Path, "ok.txt")));

			// A line without the trailing separator fails with a different message from a bad
			// path.
			site.Root.File("manifest.txt", Hash("x") + "|1|ok.txt\n");
			e = Assert.Throws<Exception>(() => new Updater(game.Path, site.Url).Run());
			Assert.Equal("Lista de arquivos do servidor esta invalida.", e.Message);
		}
	}

	/// <summary>
	/// The zip holds the three launcher and config names plus the 51 published files. pacote.txt is
	/// written as hash|length, and passing a hash makes the check fail while the length still
	/// matches.
	/// </summary>
	static void Pack(Site site, string hash) {
		string zip = Path.Combine(site.Root.Path, "pacote.zip");
		using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create)) {
			foreach (string name in new[] { "Launcher.exe", "Launcher.ini", "Settings.ini" }.Concat(
				Enumerable.Range(0, 51).Select(i => "pack/f" + i + ".txt")))
				using (StreamWriter w = new StreamWriter(archive.CreateEntry(name).Open()))
					w.Write(name.StartsWith("pack/") ? "file " + name : "from the package");
		}
		site.Root.File("pacote.txt", (hash ?? Site.Hash(File.ReadAllBytes(zip))) + "|" + new FileInfo(zip).Length);
	}

	[Fact]
	public void AFirstInstallComesAsOnePackage() {
		using (Site site = new Site())
		using (TempDir game = new TempDir()) {
			for (int i = 0; i < 51; i++) site.Add("pack/f" + i + ".txt", "file pack/f" + i + ".txt");
			site.Publish();
			Pack(site, null);
			game.File("Launcher.exe", "mine");
			game.File("Launcher.ini", "mine");
			game.File("Settings.ini", "mine");
			new Updater(game.Path, site.Url).Run();
			Assert.True(site.Requested("/pacote.zip"));
			Assert.DoesNotContain(site.Requests, r => r.StartsWith("/files/"));
			Assert.Equal("file pack/f50.txt", game.Read("pack/f50.txt"));
			foreach (string name in new[] { "Launcher.exe", "Launcher.ini", "Settings.ini" })
				Assert.Equal("mine", game.Read(name));
			Assert.False(File.Exists(Path.Combine(game.Path, "pacote.zip.part")));
		}
		// With a wrong package hash the zip is still requested, but files then come one by one and
		// Settings.ini from the package never appears.
		using (Site site = new Site())
		using (TempDir game = new TempDir()) {
			for (int i = 0; i < 51; i++) site.Add("pack/f" + i + ".txt", "file pack/f" + i + ".txt");
			site.Publish();
			Pack(site, Hash("something else"));
			new Updater(game.Path, site.Url).Run();
			Assert.True(site.Requested("/pacote.zip"));
			Assert.True(site.Requested("/files/pack/f50.txt"));
			Assert.Equal("file pack/f50.txt", game.Read("pack/f50.txt"));
			Assert.False(File.Exists(Path.Combine(game.Path, "Settings.ini")));
		}
	}

	[Fact]
	public void TweaksAreWrittenIntoIniFilesOnce() {
		using (Site site = new Site())
		using (TempDir game = new TempDir()) {
			site.Publish();
			// Each line is id|file|section|key|value, and the comment line is skipped. missing.ini
			// is not created, yet id 4 is still recorded as done.
			site.Root.File("ajustes.txt", "1|Settings.ini|AntiLag|ReduceMemory|1\n2|Settings.ini|AutoLogin|SaveData|1\n" +
				"// a comment\n3|Settings.ini|Video|Mode|2\n4|missing.ini|A|B|C\n");
			// The BOM is dropped. The first section matching "AntiLag" regardless of case gets
			// ReduceMemory rewritten. SaveData is appended at the end of AutoLogin. Video is added
			// as a new section at the end, and the second [AntiLag] is left as it was.
			game.File("Settings.ini", "\uFEFF[antilag]\r\nREDUCEMEMORY = 0\r\n\r\n[AutoLogin]\r\nUserName=x\r\n\r\n[AntiLag]\r\nReduceMemory=5");
			new Updater(game.Path, site.Url).Run();
			string expected = "[antilag]\r\nReduceMemory=1\r\n\r\n[AutoLogin]\r\nUserName=x\r\nSaveData=1\r\n\r\n" +
				"[AntiLag]\r\nReduceMemory=5\r\n[Video]\r\nMode=2\r\n";
			Assert.Equal(expected, game.Read("Settings.ini"));
			Assert.Equal(new[] { "1", "2", "3", "4" }, File.ReadAllLines(Path.Combine(game.Path, "launcher.ajustes")).OrderBy(s => s));
			Assert.False(File.Exists(Path.Combine(game.Path, "missing.ini")));

			// Ids listed in launcher.ajustes are not applied again, so the user's 0 survives.
			game.File("Settings.ini", "[AntiLag]\r\nReduceMemory=0\r\n");
			new Updater(game.Path, site.Url).Run();
			Assert.Equal("[AntiLag]\r\nReduceMemory=0\r\n", game.Read("Settings.ini"));
		}
	}

	[Fact]
	public void TheLauncherReplacesItselfOnlyWithAVerifiedNewCopy() {
		using (Site site = new Site())
		using (TempDir game = new TempDir()) {
			// UpdateSelf returns false without launcher.txt and false when the published hash
			// equals the current exe. A download that fails the hash throws and leaves the exe
			// intact. Success moves the old copy to .old, which CleanupOldLauncher deletes.
			string exe = game.File("Launcher.exe", "old launcher");
			Updater updater = new Updater(game.Path, site.Url);
			Assert.False(updater.UpdateSelf(exe));
			site.Root.File("launcher.txt", Hash("old launcher") + "|1.0");
			Assert.False(updater.UpdateSelf(exe));

			site.Root.File("launcher.txt", Hash("new launcher") + "|1.1");
			site.Root.File("launcher/Launcher.exe", "broken");
			Assert.Throws<Exception>(() => updater.UpdateSelf(exe));
			Assert.Equal("old launcher", game.Read("Launcher.exe"));

			site.Root.File("launcher/Launcher.exe", "new launcher");
			Assert.True(updater.UpdateSelf(exe));
			Assert.Equal("new launcher", game.Read("Launcher.exe"));
			Assert.Equal("old launcher", game.Read("Launcher.exe.old"));
			Updater.CleanupOldLauncher(exe);
			Assert.False(File.Exists(exe + ".old"));
		}
	}

	[Fact]
	public void TheConfiguredUpdateAddressIsUsedWhenItAnswers() {
		using (Site site = new Site())
		using (TempDir game = new TempDir()) {
			site.Publish();
			// The address has no trailing slash. The resolved one has it and was accepted after
			// manifest.txt was requested.
			string ini = game.File("Launcher.ini", "UpdateUrl = " + site.Url.TrimEnd('/'));
			Assert.Equal(site.Url, LauncherConfig.Load(ini).ResolveUpdateUrl());
			Assert.True(site.Requested("/manifest.txt"));
		}
	}

	[Fact]
	public void TheWindowUpdatesOnStartAndReCheckRehashesEveryFile() {
		using (Site site = new Site())
		using (TempDir game = new TempDir())
		using (new RegistryGuard()) {
			site.Add("a.txt", "aaaa");
			site.Publish();
			game.File("Launcher.ini", "UpdateUrl = " + site.Url + "\r\nSiteUrl = " + site.Url);
			Write(game, "a.txt", "aaaa");
			MainForm form = Gui.Open(game.Path, false, null);
			SkinButton play = Gui.Button(form, "JOGAR"), recheck = Gui.Button(form, "Re-check");
			Assert.True(play.Enabled);
			Assert.Contains("a.txt|4|", game.Read("launcher.cache"));
			// The site has no patchnotes.txt.
			Assert.Equal("Não foi possível carregar o patch notes.", Gui.Field(Gui.All<PatchNotesView>(form).Single(), "message"));

			Write(game, "a.txt", "bbbb");
			Gui.Click(recheck);
			Assert.True(Gui.Pump(() => recheck.Enabled));
			Assert.Equal("aaaa", game.Read("a.txt"));

			site.Root.File("manifest.txt", "broken");
			Gui.Click(recheck);
			Assert.True(Gui.Pump(() => recheck.Enabled));
			// A failed re-check disables play and shows the error in statusText.
			Assert.False(play.Enabled);
			Assert.Equal("Erro: Lista de arquivos do servidor esta invalida.",
				Gui.Field(form, "statusText"));

			// Closing the window while a re-check runs must not stop the update on its thread.
			site.Publish();
			Write(game, "a.txt", "cccc");
			lock (site.Requests) site.Requests.Clear();
			Gui.Click(recheck);
			form.Close();
			// Waiting until ajustes.txt is requested shows the run reached the tweaks step after
			// the window closed, and a.txt was restored on the way.
			Assert.True(Gui.Pump(() => site.Requested("/ajustes.txt")));
			Assert.Equal("aaaa", game.Read("a.txt"));
		}
	}
}
