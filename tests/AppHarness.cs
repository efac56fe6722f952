using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the app through the Player, as the phone starts it, with the server stand-in in-process on a free
/// loopback port (the app reaches it through the proxy setting) and the tests' own drug catalogue.
/// </summary>
public sealed class TestApp : IDisposable
{
	static string streamingAssets;
	readonly WebApplication server;
	public readonly Server.State state;
	public readonly string dataDir = Path.Combine(Path.GetTempPath(), "medkit-test-" + Guid.NewGuid().ToString("N"));

	readonly System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

	/// <param name="phoneCulture">the phone's culture (e.g. "ru-RU") for the test's thread and the app's worker threads</param>
	public TestApp(bool withServer = true, string seed = null, string phoneCulture = null) {
		if (phoneCulture != null)
			System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo(phoneCulture);
		if (withServer) {
			server = Server.App.Build(seed == null ? new[] { "--urls", "http://127.0.0.1:0" } : new[] { "--urls", "http://127.0.0.1:0", "--seed", seed });
			server.StartAsync().Wait();
			state = server.Services.GetRequiredService<Server.State>();
			HttpClient.DefaultProxy = new WebProxy(server.Urls.First());
		} else {
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
		}
		Player.Boot(dataDir, catalogue());
	}

	/// <summary>
	/// Quits the app and starts it again on the same data, as a second start on the phone.
	/// </summary>
	public void Restart() {
		Player.Run("quit");
		Player.Boot(dataDir, catalogue());
	}

	public string Run(params string[] commands) {
		return string.Concat(commands.Select(Player.Run));
	}

	public T Top<T>() where T : Component {
		return (T)Player.find(typeof(T).Name);
	}

	/// <summary>
	/// The first-start profile editor: name, age, the default region.
	/// </summary>
	public void CreateProfile(string name = "Anna", int age = 30) {
		Run("type ProfileEdit.inputField " + name);
		Top<ProfileEdit>().ageSlider.value = age;
		Run("tap ProfileEdit.saveClicked", "tap ProfileChoiseRegion.saveClicked");
	}

	static string catalogue() {
		if (streamingAssets != null)
			return streamingAssets;
		string dir = Path.Combine(Path.GetTempPath(), "medkit-assets-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		string assets = Path.Combine(root(), "Assets", "StreamingAssets");
		foreach (string f in Directory.GetFiles(assets, "*.db3"))
			File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
		string db = Path.Combine(dir, "belbetraDB.db3");
		using (SQLite4Unity3d.SQLiteConnection conn = new SQLite4Unity3d.SQLiteConnection(db, false)) {
			string sql = File.ReadAllText(Path.Combine(assets, "belbetraDB.sql")) + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.sql"));
			foreach (string statement in string.Join("\n", sql.Split('\n').Where(l => !l.TrimStart().StartsWith("--"))).Split(';'))
				if (statement.Trim().Length > 0)
					conn.Execute(statement);
		}
		using (ZipArchive zip = ZipFile.Open(Path.Combine(dir, "belbetraDB.zip"), ZipArchiveMode.Create))
			zip.CreateEntryFromFile(db, "belbetraDB.db3");
		File.Delete(db);
		return streamingAssets = dir;
	}

	static string root() {
		DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
		while (!Directory.Exists(Path.Combine(d.FullName, "Assets", "StreamingAssets")))
			d = d.Parent;
		return d.FullName;
	}

	public void Dispose() {
		Player.Run("quit");
		if (server != null)
			server.StopAsync().Wait();
		System.Globalization.CultureInfo.CurrentCulture = culture;
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
	}
}
