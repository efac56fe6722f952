// Stand-in for the app's servers: the REST API (api.medkit-app.example), the version check
// (www.service-host.example/service.php), the encrypted form services (www.app-backend.example) and
// the geo lookup (ip-api.com/json). Requests come through the proxy setting and are routed by path.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;

namespace Server;

public static class App {
	const string CryptKey = "CRYPT_KEY_PLACEHOLDER";
	const string SecretKey = "SECRET_KEY_PLACEHOLDER";
	const int PageSize = 20;

	// args: --urls URL [--seed FILE]. The state is app.Services.GetRequiredService<State>().
	public static WebApplication Build(string[] args) {
		WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
		builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
		State s = new State();
		if (builder.Configuration["seed"] is string seed) {
			s.LoadSeed(seed);
		}
		builder.Services.AddSingleton(s);
		WebApplication app = builder.Build();

		app.Use(async (c, next) => {
			c.Request.EnableBuffering();
			string body = await new StreamReader(c.Request.Body, Encoding.UTF8, false, 1024, true).ReadToEndAsync();
			c.Request.Body.Position = 0;
			await s.Gate.WaitAsync();
			try {
				s.Requests.Add(new Req(c.Request.Method, c.Request.Host.Value, c.Request.Path.Value, body));
				JsonObject json = null;
				if (!c.Request.HasFormContentType && body.Trim().Length > 0) {
					try {
						json = JsonNode.Parse(body) as JsonObject;
					} catch (Exception) {
					}
					if (json == null) {
						await Err(400, "The request body is not a JSON object.").ExecuteAsync(c);
						return;
					}
				}
				c.Items["json"] = json ?? new JsonObject();
				await next();
			} finally {
				s.Gate.Release();
			}
		});

		// Users
		app.MapGet("/users/app-id/{appId}", (string appId) => FindUser(s, appId) is JsonObject u ? Results.Json(u) : Err(404, "User not found."));
		app.MapPost("/users", (HttpContext c) => {
			JsonObject b = Body(c);
			string appId = Str(b["app_user_id"]);
			if (!string.IsNullOrEmpty(appId) && FindUser(s, appId) != null) {
				return Err(422, "App User Id \"" + appId + "\" has already been taken.");
			}
			StringifyAllData(b);
			return Create(s, s.Users, b);
		});
		app.MapGet("/users/{id:int}", (int id) => s.Users.TryGetValue(id, out JsonObject u) ? Results.Json(u) : Err(404, "User not found."));
		app.MapPost("/users/log-in/{id:int}", (HttpContext c, int id) => {
			if (!s.Users.TryGetValue(id, out JsonObject u)) {
				return Err(404, "User not found.");
			}
			Merge(u, Body(c));
			s.Bump("log-in/" + id);
			return Results.Json(u);
		});
		app.MapPut("/users/{id:int}", (HttpContext c, int id) => {
			if (!s.Users.TryGetValue(id, out JsonObject u)) {
				return Err(404, "User not found.");
			}
			JsonObject b = Body(c);
			StringifyAllData(b);
			Merge(u, b);
			return Results.Json(u);
		});

		// Profiles, search history, storage, favourites, schemas
		app.MapPost("/profiles", (HttpContext c) => Create(s, s.Profiles, Body(c)));
		app.MapDelete("/profiles/{id:int}", (int id) => Delete(s.Profiles, id));
		app.MapPost("/search-histories", (HttpContext c) => Create(s, s.SearchHistories, Body(c)));
		app.MapPost("/users-drugs", (HttpContext c) => Create(s, s.StorageItems, Body(c)));
		app.MapDelete("/users-drugs/{id:int}", (int id) => Delete(s.StorageItems, id));
		app.MapPost("/users-favourites", (HttpContext c) => Create(s, s.Favourites, Body(c)));
		app.MapDelete("/users-favourites/{id:int}", (int id) => Delete(s.Favourites, id));
		app.MapPost("/using-schemas", (HttpContext c) => Create(s, s.Schemas, Body(c)));

		// Reviews and comments
		app.MapPost("/drug-reviews", (HttpContext c) => {
			JsonObject b = Body(c);
			int uid = Int(b["user_id"]), drugId = Int(b["drug_id"]), grade = Int(b["grade"]);
			if (!s.Users.ContainsKey(uid)) {
				return Err(422, "Unknown user_id " + uid + ".");
			}
			if (grade < 1 || grade > 5) {
				return Err(422, "Grade must be from 1 to 5.");
			}
			// One review per user and drug: a second one replaces the first.
			Review r = s.Reviews.Values.FirstOrDefault(x => x.user_id == uid && x.drug_id == drugId);
			bool isNew = r == null;
			if (isNew) {
				r = new Review { id = s.NextId(s.Reviews), user_id = uid, drug_id = drugId, created = Now() };
				s.Reviews[r.id] = r;
			}
			FillReview(r, b);
			return Results.Json(r, statusCode: isNew ? 201 : 200);
		});
		app.MapPut("/drug-reviews/{id:int}", (HttpContext c, int id) => {
			JsonObject b = Body(c);
			if (!s.Reviews.TryGetValue(id, out Review r)) {
				return Err(404, "Review not found.");
			}
			if (b.ContainsKey("user_id") && Int(b["user_id"]) != r.user_id) {
				return Err(403, "The review belongs to another user.");
			}
			if (b.ContainsKey("grade") && (Int(b["grade"]) < 1 || Int(b["grade"]) > 5)) {
				return Err(422, "Grade must be from 1 to 5.");
			}
			FillReview(r, b);
			return Results.Json(r);
		});
		app.MapGet("/drug-reviews/drug-id/{drugId:int}/page/{page:int}", (int drugId, int page) =>
			Results.Json(s.Reviews.Values.Where(r => r.drug_id == drugId).OrderByDescending(r => r.id).Skip(page * PageSize).Take(PageSize)));
		app.MapGet("/drug-reviews/user-id/{uid:int}/drug-id/{drugId:int}", (int uid, int drugId) =>
			s.Reviews.Values.FirstOrDefault(r => r.user_id == uid && r.drug_id == drugId) is Review r ? Results.Json(r) : Err(404, "Review not found."));
		app.MapGet("/drug-reviews/average-grade/{drugId:int}", (int drugId) => {
			List<int> grades = s.Reviews.Values.Where(r => r.drug_id == drugId).Select(r => r.grade).ToList();
			double avg = grades.Count == 0 ? 0 : Math.Round(grades.Average(), 2);
			return Results.Text(avg.ToString(CultureInfo.InvariantCulture), "application/json");
		});
		app.MapGet("/drug-reviews/drug-id/{drugId:int}/count", (int drugId) =>
			Results.Text(s.Reviews.Values.Count(r => r.drug_id == drugId).ToString(CultureInfo.InvariantCulture), "application/json"));
		app.MapPost("/drug-review-comments", (HttpContext c) => {
			JsonObject b = Body(c);
			int uid = Int(b["user_id"]), reviewId = Int(b["drug_review_id"]);
			if (!s.Users.ContainsKey(uid)) {
				return Err(422, "Unknown user_id " + uid + ".");
			}
			if (!s.Reviews.TryGetValue(reviewId, out Review r)) {
				return Err(422, "Unknown drug_review_id " + reviewId + ".");
			}
			Comment cm = new Comment { id = s.NextId(s.Comments), user_id = uid, drug_review_id = reviewId, sender = Str(b["sender"]) ?? "", text = Str(b["text"]) ?? "", created = Now() };
			s.Comments[cm.id] = cm;
			r.comments++;
			return Results.Json(cm, statusCode: 201);
		});
		app.MapGet("/drug-review-comments/drug-review-id/{reviewId:int}/page/{page:int}", (int reviewId, int page) =>
			Results.Json(s.Comments.Values.Where(x => x.drug_review_id == reviewId).OrderBy(x => x.id).Skip(page * PageSize).Take(PageSize)));

		// Campaigns
		app.MapGet("/advertising-campaigns/get-banner/{type}/{uid:int}", (string type, int uid) => {
			// The least viewed campaign of the type goes out, so campaigns take turns.
			Ad a = s.Ads.Where(x => x.type == type).OrderBy(x => s.Count("view-banner/" + x.id)).FirstOrDefault();
			return a == null ? Results.NoContent() : Results.Json(new { a.id, a.banner, a.link });
		});
		app.MapPost("/advertising-campaigns/{kind:regex(^(view|click)-banner$)}/{uid:int}/{advId:int}", (string kind, int uid, int advId) =>
			s.Ads.Any(a => a.id == advId) ? Results.Json(new { id = advId, count = s.Bump(kind + "/" + advId) }) : Err(404, "Advertising campaign not found."));
		app.MapPut("/push-campaigns/{kind:regex(^(delivered|opened)$)}/{uid:int}/{pushId:int}", (string kind, int uid, int pushId) =>
			Results.Json(new { id = pushId, count = s.Bump("push-" + kind + "/" + pushId) }));
		app.MapPut("/mail-campaigns/{kind:regex(^(delivered|opened|clicked)$)}/{uid:int}/{mailId:int}", (string kind, int uid, int mailId) => {
			if (!s.Mails.TryGetValue(mailId, out Mail m)) {
				return Err(404, "Mail campaign not found.");
			}
			int n = s.Bump("mail-" + kind + "/" + mailId);
			return kind == "delivered" ? Results.Json(m) : Results.Json(new { id = mailId, count = n });
		});

		// Form services
		app.MapPost("/service.php", async Task<IResult> (HttpContext c) => (await Form(c))["action"] == "kg_get_minversion_belbetra"
			? Results.Text(new JsonObject { ["version"] = s.MinVersion }.ToJsonString(), "application/json") : Results.Text("Unknown action"));
		app.MapPost("/belbetra.php", Task<IResult> (HttpContext c) => Crypted(c, a => a == "getOfficialDescription",
			p => new JsonObject { ["OfficialDescription"] = s.Descriptions.GetValueOrDefault(Int(p["id"]), "") }));
		app.MapPost("/eng_analitycs_service.php", Task<IResult> (HttpContext c) => Crypted(c, a => a == "send_event", p => {
			s.Events.Add(p);
			return new JsonObject { ["success"] = true };
		}));
		// No store can be asked here, so no receipt is paid.
		app.MapPost("/eng_validation_service.php", Task<IResult> (HttpContext c) => Crypted(c, a => a == "inapp_validation" || a == "inapp_validation_sandbox",
			p => new JsonObject { ["success"] = false }));

		// Geo lookup as ip-api.com answers it; there is no location database here.
		app.MapGet("/json", (HttpContext c) => {
			IPAddress ip = c.Connection.RemoteIpAddress;
			if (ip.IsIPv4MappedToIPv6) {
				ip = ip.MapToIPv4();
			}
			byte[] b = ip.GetAddressBytes();
			bool v4 = b.Length == 4;
			string message = IPAddress.IsLoopback(ip) || ip.IsIPv6LinkLocal || (v4 && (b[0] == 0 || b[0] >= 224 || (b[0] == 169 && b[1] == 254))) ? "reserved range"
				: ip.IsIPv6UniqueLocal || ip.IsIPv6SiteLocal || (v4 && (b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] < 32) || (b[0] == 192 && b[1] == 168))) ? "private range"
				: "no location data";
			// The status is always "fail" here, even for a public address, for which ip-api.com
			// answers "success" with location fields.
			return Results.Json(new JsonObject { ["status"] = "fail", ["message"] = message, ["query"] = ip.ToString() });
		});

		// Banner and mail images from the seed; anything else is unknown.
		app.MapFallback("{**path}", (HttpContext c) => {
			string path = c.Request.Path.Value;
			if (HttpMethods.IsGet(c.Request.Method) && s.Images.TryGetValue(path, out byte[] img)) {
				return Results.Bytes(img, new FileExtensionContentTypeProvider().TryGetContentType(path, out string type) ? type : "application/octet-stream");
			}
			return Err(404, "Page not found.");
		});
		return app;
	}

	public static int Int(JsonNode n) {
		if (n is not JsonValue v) {
			return 0;
		}
		if (v.TryGetValue(out int i)) {
			return i;
		}
		if (v.TryGetValue(out double d)) {
			return (int)d;
		}
		return v.TryGetValue(out string str) && int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
	}

	public static string Str(JsonNode n) {
		return n == null ? null : n is JsonValue v && v.TryGetValue(out string str) ? str : n.ToJsonString();
	}

	// A Yii2 error body, which the client's retry queue recognises by its "type".
	static IResult Err(int status, string message) {
		string name = ReasonPhrases.GetReasonPhrase(status);
		return Results.Json(new JsonObject { ["name"] = name, ["message"] = message, ["code"] = 0, ["status"] = status,
			["type"] = "yii\\web\\" + name.Replace(" ", "") + "HttpException" }, statusCode: status);
	}

	static JsonObject Body(HttpContext c) {
		return (JsonObject)c.Items["json"];
	}

	static async Task<IFormCollection> Form(HttpContext c) {
		return c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;
	}

	static string Now() {
		return DateTime.Now.ToString("yyyy-M-d HH:mm:ss", CultureInfo.InvariantCulture);
	}

	static JsonObject FindUser(State s, string appId) {
		return s.Users.Values.FirstOrDefault(u => Str(u["app_user_id"]) == appId);
	}

	static void StringifyAllData(JsonObject b) {
		if (b["all_data"] is JsonNode a && a is not JsonValue) {
			b["all_data"] = a.ToJsonString();
		}
	}

	static void Merge(JsonObject to, JsonObject from) {
		foreach (var kv in from.ToList()) {
			if (kv.Key != "id") {
				to[kv.Key] = kv.Value?.DeepClone();
			}
		}
	}

	static IResult Create(State s, Dictionary<int, JsonObject> table, JsonObject row) {
		int id = s.NextId(table);
		row["id"] = id;
		table[id] = row;
		return Results.Json(new JsonObject { ["id"] = id }, statusCode: 201);
	}

	static IResult Delete(Dictionary<int, JsonObject> table, int id) {
		table.Remove(id);
		return Results.NoContent();
	}

	static void FillReview(Review r, JsonObject b) {
		if (b.ContainsKey("grade")) {
			r.grade = Int(b["grade"]);
		}
		if (b.ContainsKey("weight")) {
			r.weight = Int(b["weight"]);
		}
		if (b.ContainsKey("sender")) {
			r.sender = Str(b["sender"]);
		}
		if (b.ContainsKey("text")) {
			r.text = Str(b["text"]);
		}
	}

	// Fields action, data, hash, iv: hash = md5hex(data + SecretKey); data = Base64(AES-256-CBC-PKCS7 of
	// UTF8(Base64(UTF8(json)))) with key SHA256(UTF8(CryptKey)) and IV the ASCII bytes of iv.
	static async Task<IResult> Crypted(HttpContext c, Func<string, bool> isAction, Func<JsonObject, JsonObject> work) {
		IFormCollection f = await Form(c);
		if (!isAction(f["action"].ToString())) {
			return Results.Text("Unknown action");
		}
		string data = f["data"].ToString();
		string hash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(data + SecretKey)));
		if (!string.Equals(hash, f["hash"].ToString(), StringComparison.OrdinalIgnoreCase)) {
			return Results.Text("Wrong hash");
		}
		JsonObject payload = null;
		try {
			using Aes aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(CryptKey));
			byte[] p64 = aes.DecryptCbc(Convert.FromBase64String(data), Encoding.ASCII.GetBytes(f["iv"].ToString()));
			payload = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.UTF8.GetString(p64)))) as JsonObject;
		} catch (Exception) {
		}
		if (payload == null) {
			return Results.Text("Wrong data");
		}
		return Results.Text(work(payload).ToJsonString(), "application/json");
	}
}
