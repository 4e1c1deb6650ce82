using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The window tests share the registry and one X display, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A new folder under the temp path, deleted with everything in it on Dispose.
/// </summary>
internal sealed class TempDir : IDisposable {
	public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));

	public TempDir() { Directory.CreateDirectory(Path); }

	public string File(string name, string text) {
		string path = System.IO.Path.Combine(Path, name);
		Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
		System.IO.File.WriteAllText(path, text);
		return path;
	}

	public string Read(string name) { return System.IO.File.ReadAllText(System.IO.Path.Combine(Path, name)); }

	public void Dispose() { try { Directory.Delete(Path, true); } catch (IOException) { } }
}

/// <summary>
/// Empties the launcher's registry keys for a test and puts back what was there on Dispose; keys
/// that did not exist are deleted again from the first missing parent down.
/// </summary>
internal sealed class RegistryGuard : IDisposable {
	static readonly string[] Paths = { Const(typeof(GameSettings), "KeyPath"), @"Software\CalroRia\Launcher", Const(typeof(Dep), "LayersKey") };
	readonly Dictionary<string, Dictionary<string, object>> saved = new Dictionary<string, Dictionary<string, object>>();
	readonly List<string> created = new List<string>();

	public RegistryGuard() {
		foreach (string path in Paths) {
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path, true)) {
				if (key == null) {
					created.Add(FirstMissing(path));
					continue;
				}
				Dictionary<string, object> values = new Dictionary<string, object>();
				foreach (string name in key.GetValueNames()) {
					values[name] = key.GetValue(name);
					key.DeleteValue(name);
				}
				saved[path] = values;
			}
		}
	}

	static string Const(Type type, string name) {
		return (string)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
	}

	static string FirstMissing(string path) {
		string[] parts = path.Split('\\');
		for (int i = 1; i <= parts.Length; i++) {
			string part = string.Join("\\", parts, 0, i);
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(part))
				if (key == null) return part;
		}
		return path;
	}

	public void Dispose() {
		foreach (string path in created) Registry.CurrentUser.DeleteSubKeyTree(path, false);
		foreach (KeyValuePair<string, Dictionary<string, object>> pair in saved) {
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(pair.Key)) {
				foreach (string name in key.GetValueNames()) key.DeleteValue(name);
				foreach (KeyValuePair<string, object> value in pair.Value) key.SetValue(value.Key, value.Value);
			}
		}
	}
}

/// <summary>
/// Drives WinForms the way a player's input would: protected handlers called through reflection
/// and the message queue pumped until a condition holds.
/// </summary>
internal static class Gui {
	public static void Raise(Control control, string handler, EventArgs e) {
		MethodInfo method = null;
		for (Type t = control.GetType(); method == null; t = t.BaseType)
			method = t.GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
		method.Invoke(control, new object[] { e });
	}

	public static void Click(Control control) { Raise(control, "OnClick", EventArgs.Empty); }

	public static void Mouse(Control control, string handler, int x, int y) {
		Raise(control, handler, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
	}

	/// <summary>
	/// A private field, for what a control shows only as painted pixels or text.
	/// </summary>
	public static object Field(Control control, string name) {
		return control.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
	}

	public static bool Pump(Func<bool> done, int milliseconds = 8000) {
		DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
		while (!done()) {
			if (DateTime.Now > until) return false;
			Application.DoEvents();
			Thread.Sleep(10);
		}
		return true;
	}

	public static IEnumerable<T> All<T>(Control root) where T : Control {
		foreach (Control c in root.Controls) {
			if (c is T) yield return (T)c;
			foreach (T inner in All<T>(c)) yield return inner;
		}
	}

	public static SkinButton Button(MainForm form, string text) {
		return All<SkinButton>(form).First(b => b.Text == text);
	}

	/// <summary>
	/// The drawer panel that holds a control of type T: PatchNotesView or the settings' TextBox.
	/// </summary>
	public static Panel Drawer<T>(MainForm form) where T : Control {
		return form.Controls.OfType<Panel>().First(p => All<T>(p).Any());
	}

	/// <summary>
	/// Opens the launcher on a game folder as Program.Main does, shown and past its Shown handler.
	/// </summary>
	public static MainForm Open(string dir, bool offline, string panel) {
		MainForm form = new MainForm(dir, LauncherConfig.Load(System.IO.Path.Combine(dir, "Launcher.ini")), offline, panel);
		form.Show();
		Assert.True(Pump(() => Button(form, "Re-check").Enabled), "the launcher never became ready");
		return form;
	}
}
