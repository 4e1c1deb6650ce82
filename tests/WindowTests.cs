using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class WindowTests {
	[Fact]
	public void OpensOfflineWithItsButtonsAndDrawers() {
		using (TempDir dir = new TempDir())
		using (new RegistryGuard()) {
			MainForm form = Gui.Open(dir.Path, true, null);
			Assert.Equal(Ui.Width, form.ClientSize.Width);
			Assert.Equal(7, Gui.All<SkinButton>(form).Count());
			Assert.True(Gui.Button(form, "JOGAR").Enabled);
			Panel notes = Gui.Drawer<PatchNotesView>(form), settings = Gui.Drawer<TextBox>(form);
			Assert.False(notes.Visible || settings.Visible);
			form.Close();

			form = Gui.Open(dir.Path, true, "config");
			settings = Gui.Drawer<TextBox>(form);
			Assert.True(settings.Visible);
			// Esc shuts the open drawer.
			Gui.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Escape));
			Assert.False(settings.Visible);
			form.Close();

			form = Gui.Open(dir.Path, true, "notas");
			notes = Gui.Drawer<PatchNotesView>(form);
			Assert.True(notes.Visible);
			// The drawer's own close button.
			Gui.Click(notes.Controls.OfType<ThemedButton>().Single());
			Assert.False(notes.Visible);
			form.Close();
		}
	}

	[Fact]
	public void TheWindowDragsByItsBackgroundAndCloses() {
		using (TempDir dir = new TempDir())
		using (new RegistryGuard()) {
			MainForm form = Gui.Open(dir.Path, true, null);
			Gui.Mouse(form, "OnMouseDown", 500, 300);
			Assert.True(form.Visible);
			Gui.Click(Gui.All<SkinButton>(form).Single(b => b.Bounds == Ui.Close));
			Assert.True(form.IsDisposed);
		}
	}

	[Fact]
	public void ADotMovesTheSlideshowToItsSlide() {
		using (TempDir dir = new TempDir())
		using (new RegistryGuard()) {
			MainForm form = Gui.Open(dir.Path, true, null);
			Func<Color> shown = delegate {
				using (Bitmap bmp = new Bitmap(1, 1)) {
					using (Graphics g = Graphics.FromImage(bmp))
						form.PaintBackdrop(g, new Rectangle(600, 200, 1, 1), Point.Empty);
					return bmp.GetPixel(0, 0);
				}
			};
			Color first = shown();
			// The second of two dots sits at x 812, y 56; a fade takes 700 ms.
			Gui.Mouse(form, "OnMouseDown", 816, 60);
			Gui.Pump(() => false, 1000);
			Assert.NotEqual(first, shown());
			Gui.Mouse(form, "OnMouseDown", 798, 60);
			Gui.Pump(() => false, 1000);
			Assert.Equal(first, shown());
			form.Close();
		}
	}

	static Panel Settings(string dir) {
		MainForm form = Gui.Open(dir, true, "config");
		return Gui.Drawer<TextBox>(form);
	}

	[Fact]
	public void TheSettingsDrawerSavesToTheRegistryAndSettingsIni() {
		using (TempDir dir = new TempDir())
		using (new RegistryGuard()) {
			string ini = dir.File("Settings.ini", "[AntiLag]\r\nReduceMemory = 0\r\n\r\n[AutoLogin]\r\nUser = \"someone\"\r\n");
			Panel panel = Settings(dir.Path);
			Selector[] selectors = Gui.All<Selector>(panel).ToArray();
			ToggleSwitch[] toggles = Gui.All<ToggleSwitch>(panel).ToArray();
			Assert.Equal("someone", Gui.All<TextBox>(panel).Single().Text);
			selectors[0].SelectedIndex = 8;
			toggles[0].Checked = false;
			toggles[2].Checked = false;
			Gui.All<Slider>(panel).Single().Value = 7;
			selectors[1].SelectedIndex = 1;
			toggles[4].Checked = true;
			Gui.All<TextBox>(panel).Single().Text = " pla\"yer ";
			Gui.Click(Gui.All<ThemedButton>(panel).Single(b => b.Text == "Salvar"));
			Assert.Contains(Gui.All<Label>(panel), l => l.Text == "✓ Configurações salvas");

			GameSettings saved = GameSettings.Load();
			Assert.Equal(8, saved.Resolution);
			Assert.False(saved.WindowMode);
			Assert.True(saved.Sound);
			Assert.False(saved.Music);
			Assert.Equal(7, saved.Volume);
			Assert.Equal("Eng", saved.Language);
			Assert.Equal("1", ClientIni.Get(ini, "AntiLag", "ReduceMemory"));
			Assert.Equal("player", ClientIni.Get(ini, "AutoLogin", "User"));
			Assert.Equal("1", ClientIni.Get(ini, "AutoLogin", "SaveData"));
			panel.FindForm().Close();

			// The next start shows what was saved.
			panel = Settings(dir.Path);
			Assert.Equal("1920x1080", Gui.All<Selector>(panel).First().Options[Gui.All<Selector>(panel).First().SelectedIndex]);
			Assert.Equal("player", Gui.All<TextBox>(panel).Single().Text);
			Assert.True(Gui.All<ToggleSwitch>(panel).ToArray()[4].Checked);
			panel.FindForm().Close();
		}
	}

	[Fact]
	public void TheDepToggleWritesAtOnce() {
		using (TempDir dir = new TempDir())
		using (new RegistryGuard()) {
			string exe = Path.Combine(dir.Path, "Main.exe");
			Panel panel = Settings(dir.Path);
			ToggleSwitch dep = Gui.All<ToggleSwitch>(panel).ToArray()[3];
			Assert.False(dep.Checked);
			Gui.Click(dep);
			Assert.True(Dep.IsExcluded(exe));
			Assert.Contains(Gui.All<Label>(panel), l => l.Text == "✓ Main.exe fora do DEP");
			Gui.Click(dep);
			Assert.False(Dep.IsExcluded(exe));
			panel.FindForm().Close();
		}
	}

	[Fact]
	public void ClientDefaultsAreAppliedOnce() {
		using (TempDir dir = new TempDir())
		using (new RegistryGuard()) {
			// Without Settings.ini nothing is marked, so the defaults wait for the file.
			Gui.Open(dir.Path, true, null).Close();
			string ini = dir.File("Settings.ini", "[AntiLag]\r\nReduceMemory = 1\r\n");
			Gui.Open(dir.Path, true, null).Close();
			Assert.Equal("0", ClientIni.Get(ini, "AntiLag", "ReduceMemory"));
			Assert.Equal("john doe", ClientIni.Get(ini, "AutoLogin", "User"));
			Assert.Equal("1", ClientIni.Get(ini, "AutoLogin", "SaveData"));
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\CalroRia\Launcher"))
				Assert.Equal(1, key.GetValue("ClientDefaults16"));

			ClientIni.Set(ini, "AntiLag", "ReduceMemory", "1");
			Gui.Open(dir.Path, true, null).Close();
			Assert.Equal("1", ClientIni.Get(ini, "AntiLag", "ReduceMemory"));
		}
	}
}
