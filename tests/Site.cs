using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

/// <summary>
/// An update site laid out in a temporary folder and served by HttpListener on 127.0.0.1 at a
/// free port. Missing files answer 404; every requested path is recorded.
/// </summary>
internal sealed class Site : IDisposable {
	public readonly TempDir Root = new TempDir();
	public readonly string Url;
	public readonly List<string> Requests = new List<string>();
	readonly HttpListener listener = new HttpListener();
	readonly StringBuilder manifest = new StringBuilder();

	public Site() {
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve() {
		while (listener.IsListening) {
			HttpListenerContext context;
			try { context = listener.GetContext(); } catch (Exception) { return; }
			string path = Path.Combine(Root.Path, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
			lock (Requests) Requests.Add(Uri.UnescapeDataString(context.Request.Url.AbsolutePath));
			try {
				if (!File.Exists(path)) {
					context.Response.StatusCode = 404;
				} else {
					byte[] body = File.ReadAllBytes(path);
					context.Response.ContentLength64 = body.Length;
					if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body, 0, body.Length);
				}
				context.Response.Close();
			} catch (Exception) {
				context.Response.Abort();
			}
		}
	}

	public bool Requested(string path) {
		lock (Requests) return Requests.Contains(path);
	}

	public static string Hash(byte[] data) {
		using (SHA256 sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
	}

	/// <summary>
	/// Puts a file under files/ and lists it in the manifest; keep marks it as kept once present.
	/// </summary>
	public void Add(string path, string text, bool keep = false) {
		byte[] data = Encoding.UTF8.GetBytes(text);
		manifest.Append(Hash(data) + "|" + data.Length + "|" + path + "|" + (keep ? "keep" : "") + "\n");
		Root.File("files/" + path, text);
	}

	public void Publish() { Root.File("manifest.txt", manifest.ToString()); }

	public void Dispose() {
		listener.Close();
		Root.Dispose();
	}
}
