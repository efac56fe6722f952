// Stand-in for the app's servers: their database, held in memory. What the client sends is kept as
// received (JsonObject rows, all_data a string); ads, mails, descriptions and the minimum version
// come only from the seed file.
using System.Text.Json.Nodes;

namespace Server;

public class Review {
	public int id { get; set; }
	public int user_id { get; set; }
	public int drug_id { get; set; }
	public int grade { get; set; }
	public int weight { get; set; }
	public string sender { get; set; }
	public string text { get; set; }
	public string created { get; set; }
	public int comments { get; set; }
}

public class Comment {
	public int id { get; set; }
	public int user_id { get; set; }
	public int drug_review_id { get; set; }
	public string sender { get; set; }
	public string text { get; set; }
	public string created { get; set; }
}

public class Ad {
	public int id { get; set; }
	public string type { get; set; }
	public string banner { get; set; }
	public string link { get; set; }
}

public class Mail {
	public int id { get; set; }
	public string title_text { get; set; }
	public string short_text { get; set; }
	public string button_text { get; set; }
	public string link { get; set; }
	public string banner { get; set; }
}

public record Req(string Method, string Host, string Path, string Body);

public class State {
	public string MinVersion = "1.0.0";
	public List<Ad> Ads = new();
	public Dictionary<int, Mail> Mails = new();
	public Dictionary<int, string> Descriptions = new();
	public Dictionary<string, byte[]> Images = new();

	public Dictionary<int, JsonObject> Users = new(), Profiles = new(), SearchHistories = new(), StorageItems = new(), Favourites = new(), Schemas = new();
	public Dictionary<int, Review> Reviews = new();
	public Dictionary<int, Comment> Comments = new();
	// Decrypted send_event payloads.
	public List<JsonObject> Events = new();
	// "log-in/uid", "view-banner/advId", "click-banner/advId", "push-delivered/id", "push-opened/id", "mail-delivered/id", "mail-opened/id", "mail-clicked/id".
	public Dictionary<string, int> Counters = new();
	// Every request as received, in order.
	public List<Req> Requests = new();
	// Held while a request is handled; a test may take it to read the state between requests.
	public readonly SemaphoreSlim Gate = new(1, 1);

	readonly Dictionary<object, int> lastIds = new();

	public int NextId(object table) {
		lastIds.TryGetValue(table, out int n);
		return lastIds[table] = n + 1;
	}

	public int Count(string key) {
		return Counters.GetValueOrDefault(key);
	}

	public int Bump(string key) {
		return Counters[key] = Count(key) + 1;
	}

	public void LoadSeed(string file) {
		string dir = Path.GetDirectoryName(Path.GetFullPath(file));
		JsonNode seed = JsonNode.Parse(File.ReadAllText(file));
		MinVersion = App.Str(seed["min_version"]) ?? MinVersion;
		foreach (JsonNode a in seed["ads"]?.AsArray() ?? new JsonArray()) {
			Ads.Add(new Ad { id = App.Int(a["id"]), type = App.Str(a["type"]), banner = App.Str(a["banner"]), link = App.Str(a["link"]) ?? "" });
			LoadImage(a, dir);
		}
		foreach (JsonNode m in seed["mails"]?.AsArray() ?? new JsonArray()) {
			Mails[App.Int(m["id"])] = new Mail { id = App.Int(m["id"]), title_text = App.Str(m["title_text"]) ?? "", short_text = App.Str(m["short_text"]) ?? "",
				button_text = App.Str(m["button_text"]) ?? "", link = App.Str(m["link"]) ?? "", banner = App.Str(m["banner"]) ?? "" };
			LoadImage(m, dir);
		}
		foreach (var d in seed["descriptions"]?.AsObject() ?? new JsonObject()) {
			Descriptions[int.Parse(d.Key)] = App.Str(d.Value) ?? "";
		}
		Console.Error.WriteLine("Server::LoadSeed " + file + ": " + Ads.Count + " ads, " + Mails.Count + " mails, " + Descriptions.Count + " descriptions, min version " + MinVersion);
	}

	void LoadImage(JsonNode n, string dir) {
		string banner = App.Str(n["banner"]);
		if (n["image"] != null) {
			Images[banner] = File.ReadAllBytes(Path.Combine(dir, App.Str(n["image"])));
		} else if (n["image_base64"] != null) {
			Images[banner] = Convert.FromBase64String(App.Str(n["image_base64"]));
		}
	}
}
