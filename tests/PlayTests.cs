using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class PlayTests {
	static int Games() { return Process.GetProcessesByName("Main").Length; }

	[Fact]
	public void PlayStartsMainExeAndNoThirdCopy() {
		Assert.Equal(0, Games());
		using (TempDir game = new TempDir())
		using (new RegistryGuard()) {
			MainForm form = Gui.Open(game.Path, true, null);
			SkinButton play = Gui.Button(form, "JOGAR");
			try {
				Gui.Click(play);
				Assert.Equal("Não encontrei o Main.exe nesta pasta.", Gui.Field(form, "statusText"));

				// The game's stand-in, built beside the tests.
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Main.exe"), Path.Combine(game.Path, "Main.exe"));
				for (int copies = 1; copies <= 2; copies++) {
					Gui.Click(play);
					Assert.Equal("Jogo aberto. Bom jogo!", Gui.Field(form, "statusText"));
					Assert.False(play.Enabled);
					Assert.True(Gui.Pump(() => Games() == copies));
					// Play comes back 3 s after a launch.
					Assert.True(Gui.Pump(() => play.Enabled));
				}
				Gui.Click(play);
				Assert.Equal("Limite de 2 jogos abertos por computador.", Gui.Field(form, "statusText"));
				Gui.Pump(() => false, 500);
				Assert.Equal(2, Games());
			} finally {
				foreach (Process p in Process.GetProcessesByName("Main")) p.Kill();
				form.Close();
			}
		}
	}

	[Fact]
	public void TheServerStatusComesFromTheSite() {
		using (Site site = new Site())
		using (TempDir game = new TempDir())
		using (new RegistryGuard()) {
			game.File("Launcher.ini", "SiteUrl = " + site.Url.TrimEnd('/'));
			site.Root.File("api/online.php", "{\"up\": true, \"online\": 42}");
			MainForm form = Gui.Open(game.Path, true, null);
			Assert.True(Gui.Pump(() => Gui.Field(form, "serverState").Equals(SiteInfo.ServerState.Online)));
			Assert.Equal(42, Gui.Field(form, "players"));
			form.Close();

			site.Root.File("api/online.php", "{\"up\": false, \"online\": 42}");
			form = Gui.Open(game.Path, true, null);
			Assert.True(Gui.Pump(() => Gui.Field(form, "serverState").Equals(SiteInfo.ServerState.Offline)));
			Assert.Equal(-1, Gui.Field(form, "players"));
			form.Close();
		}
	}

	[Fact]
	public void TheSiteButtonOpensOnlyWebAddresses() {
		using (TempDir game = new TempDir())
		using (new RegistryGuard()) {
			game.File("Launcher.ini", "SiteUrl = file:///etc/passwd");
			MainForm form = Gui.Open(game.Path, true, null);
			Gui.Click(Gui.All<SkinButton>(form).Single(b => b.Bounds == Ui.Site));
			// Mono here can't hand an address to a browser (shared/NOTES.md), so the failure shows.
			Assert.Equal("Não consegui abrir o navegador: https://calroria.example/", Gui.Field(form, "statusText"));
			form.Close();
		}
	}
}
