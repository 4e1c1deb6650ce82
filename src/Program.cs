/*
 * Sets up the process and runs MainForm with Launcher.ini from the executable's folder, a
 * "/offline" flag and an optional "/abrir:" value from the command line.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal static class Program {
	[STAThread]
	private static void Main(string[] args) {
		try {
			// The OR keeps any protocols already enabled, and an exception where the runtime
			// rejects the value is ignored.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
		} catch {
		}

		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);

		Updater.CleanupOldLauncher(Application.ExecutablePath);

		string startup = AppDomain.CurrentDomain.BaseDirectory;
		LauncherConfig config = LauncherConfig.Load(Path.Combine(startup, "Launcher.ini"));
		bool offline = Array.Exists(args, delegate(string a) {
			return a.Equals("/offline", StringComparison.OrdinalIgnoreCase);
		});
		string open = Array.Find(args, delegate(string a) {
			return a.StartsWith("/abrir:", StringComparison.OrdinalIgnoreCase);
		});
		// "/abrir:" is 7 characters, so only the text after it is passed, or null when the
		// argument is missing.
		Application.Run(new MainForm(startup, config, offline, open == null ? null : open.Substring(7)));
	}
}
