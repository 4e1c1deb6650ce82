using System.Collections.Generic;
using System.IO;
using Xunit;

public class ParserTests {
	[Fact]
	public void PatchNotesSplitIntoReleasesWithTaggedItems() {
		List<PatchRelease> releases = PatchNotesParser.Parse(
			"\uFEFFloose item\r\n" +
			"#1.2|10/12/2026|Inverno\r\n" +
			"+ new map\r\n* faster\n// hidden\n\n! fixed crash\n- old event\n? other\n" +
			"# 1.1 \n+\n");
		Assert.Equal(3, releases.Count);
		Assert.Equal("", releases[0].Version);
		Assert.Null(releases[0].Items[0].Tag);
		Assert.Equal("loose item", releases[0].Items[0].Text);

		PatchRelease winter = releases[1];
		Assert.Equal(new[] { "1.2", "10/12/2026", "Inverno" }, new[] { winter.Version, winter.Date, winter.Title });
		Assert.Equal(5, winter.Items.Count);
		Assert.Equal(new[] { "NOVO", "MELHORIA", "CORREÇÃO", "REMOVIDO", null },
			winter.Items.ConvertAll(i => i.Tag).ToArray());
		Assert.Equal("new map", winter.Items[0].Text);
		Assert.Equal(Theme.TagFix, winter.Items[2].Color);
		Assert.Equal("? other", winter.Items[4].Text);

		Assert.Equal("1.1", releases[2].Version);
		Assert.Equal("", releases[2].Date);
		Assert.Equal("", releases[2].Items[0].Text);
	}

	[Fact]
	public void ServerStatusIsOnlineOnlyWhenUpIsTrue() {
		int players;
		Assert.Equal(SiteInfo.ServerState.Online, SiteInfo.ParseOnline("{\"up\": true, \"online\": 42}", out players));
		Assert.Equal(42, players);
		Assert.Equal(SiteInfo.ServerState.Online, SiteInfo.ParseOnline("{\"up\": true}", out players));
		Assert.Equal(-1, players);
		Assert.Equal(SiteInfo.ServerState.Offline, SiteInfo.ParseOnline("{\"up\": false, \"online\": 5}", out players));
		Assert.Equal(-1, players);
		Assert.Equal(SiteInfo.ServerState.Offline, SiteInfo.ParseOnline("{\"up\": \"true\"}", out players));
	}

	[Fact]
	public void LauncherIniReplacesStaleValuesAndIsRewritten() {
		using (TempDir dir = new TempDir()) {
			string path = Path.Combine(dir.Path, "Launcher.ini");
			LauncherConfig defaults = LauncherConfig.Load(path);
			Assert.Equal(LauncherConfig.DefaultUpdateUrl, defaults.UpdateUrl);
			Assert.False(File.Exists(path));

			dir.File("Launcher.ini", "; comment = x\r\nUPDATEURL = \"http://127.0.0.1:9/up\"\r\nSiteUrl=http://127.0.0.1:9/?a=b\r\n");
			LauncherConfig fresh = LauncherConfig.Load(path);
			Assert.Equal("http://127.0.0.1:9/up/", fresh.UpdateUrl);
			Assert.Equal("http://127.0.0.1:9/?a=b", fresh.SiteUrl);
			Assert.Contains("comment", File.ReadAllText(path));

			dir.File("Launcher.ini", "UpdateUrl = http://old.duckdns.org:8080/\r\nTitle = LorlaRex\r\nGameExe = Game.exe\r\n");
			LauncherConfig stale = LauncherConfig.Load(path);
			Assert.Equal(LauncherConfig.DefaultUpdateUrl, stale.UpdateUrl);
			Assert.Equal("CalroRia", stale.Title);
			LauncherConfig again = LauncherConfig.Load(path);
			Assert.Equal(LauncherConfig.DefaultUpdateUrl, again.UpdateUrl);
			Assert.Equal("Game.exe", again.GameExe);
			Assert.DoesNotContain("LorlaRex", File.ReadAllText(path));
		}
	}
}
