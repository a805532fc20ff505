// Stand-in for the game's server: an HTTP listener on 127.0.0.1 (a free port), started in-process by
// the host and the tests, answering synchronize.php (register, synchronize, ping) and actions.php as
// the game's ConnectionManager calls them (POSTed form fields, JSON answers). State lives in memory
// and, given a state file, is kept there across runs (sessions are not: a new run answers new ones).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;

namespace GameServer
{
	public partial class Server
	{
		const int RESULT_OK = 0, RESULT_NOT_REGISTERED = 1;

		readonly object gate = new object();
		readonly Random random = new Random();
		readonly Dictionary<long, Player> players = new Dictionary<long, Player>();
		readonly Dictionary<string, Player> sessions = new Dictionary<string, Player>();
		long nextUserId = 100001;
		Player web;
		HttpListener listener;
		readonly string statePath;
		string saved;

		// What a later run needs.
		class State { public long nextUserId; public int nextMessageId; public long web; public List<Player> players; }
		static readonly JsonSerializerOptions stateOptions = new JsonSerializerOptions { IncludeFields = true,
			PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate };

		// "http://127.0.0.1:PORT/" once started: what Config.APP_URL is set to.
		public string Url { get; private set; }

		// seedPath: the seed file (Seed.cs) or null. catalogPath: the game's Resources/Constants.json,
		// read for powerup prices, the level order and the sections; by default the one beside the program.
		// statePath: the state file, loaded here and written after each request that changed the state;
		// null keeps it in memory only.
		public Server(string seedPath, string catalogPath = null, string statePath = null)
		{
			loadSeed(seedPath);
			loadCatalog(catalogPath ?? Path.Combine(AppContext.BaseDirectory, "Resources", "Constants.json"));
			this.statePath = statePath;
			if (statePath == null || !File.Exists(statePath)) return;
			State s = JsonSerializer.Deserialize<State>(saved = File.ReadAllText(statePath), stateOptions);
			nextUserId = s.nextUserId;
			nextMessageId = s.nextMessageId;
			foreach (Player p in s.players) players[p.id] = p;
			players.TryGetValue(s.web, out web);
		}

		void save()
		{
			if (statePath == null) return;
			string s = JsonSerializer.Serialize(new State { nextUserId = nextUserId, nextMessageId = nextMessageId,
				web = web == null ? 0 : web.id, players = new List<Player>(players.Values) }, stateOptions);
			if (s == saved) return;
			File.WriteAllText(statePath + ".tmp", s);
			File.Move(statePath + ".tmp", statePath, true);
			saved = s;
		}

		public void Start()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			listener = new HttpListener();
			listener.Prefixes.Add(Url);
			listener.Start();
			HttpListener l = listener;
			new Thread(() => serve(l)) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			if (listener != null) listener.Close();
			listener = null;
		}

		// The ids of the players registered so far.
		public List<long> UserIds { get { lock (gate) return new List<long>(players.Keys); } }

		// A player's stored data record (the game's GameData keys, times absolute) as JSON, or null.
		public string PlayerData(long userId)
		{
			lock (gate) return players.ContainsKey(userId) ? players[userId].data.ToJsonString(relaxed) : null;
		}

		// The web start: a synchronize answer (SyncResult JSON, what the page hands the game as
		// FlashManager.GAME_DATA) for the web player, linked to the seed's Facebook profile; made on the
		// first call, the same player afterwards.
		public string WebGameData()
		{
			lock (gate) {
				if (web == null) {
					web = newPlayer(new JsonObject { ["coins"] = 100, ["lives"] = MAX_LIVES, ["lastLifeTime"] = 0,
						["lastLifeTimeFb"] = 0, ["email"] = FacebookEmail ?? "", ["fbuid"] = FacebookId ?? "",
						["firstName"] = FacebookFirstName ?? "",
						["fullName"] = FacebookId == null ? "" : FacebookFirstName + " " + FacebookLastName });
					web.fbCoins = true;
				}
				string a = answer(web, new JsonArray());
				save();
				return a;
			}
		}

		void serve(HttpListener l)
		{
			while (true) {
				HttpListenerContext c;
				try { c = l.GetContext(); } catch (Exception) { return; }
				string body = null;
				int status = 404;
				try {
					Dictionary<string, string> f = form(c.Request);
					string path = c.Request.Url.AbsolutePath;
					lock (gate) {
						if (path.EndsWith("/synchronize.php")) body = synchronize(f);
						else if (path.EndsWith("/actions.php")) body = actions(f);
						save();
					}
					if (body != null) status = 200;
				} catch (Exception e) {
					Console.WriteLine("server: " + e);
					status = 500;
				}
				try {
					byte[] b = Encoding.UTF8.GetBytes(body ?? "");
					c.Response.StatusCode = status;
					c.Response.ContentType = "application/json";
					c.Response.OutputStream.Write(b, 0, b.Length);
					c.Response.Close();
				} catch (Exception) { }
			}
		}

		// The query string and the URL-encoded form body.
		static Dictionary<string, string> form(HttpListenerRequest r)
		{
			Dictionary<string, string> f = new Dictionary<string, string>();
			foreach (string k in r.QueryString.AllKeys)
				if (k != null) f[k] = r.QueryString[k];
			string body = new StreamReader(r.InputStream, Encoding.UTF8).ReadToEnd();
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				int i = pair.IndexOf('=');
				f[WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
			}
			return f;
		}

		static string get(Dictionary<string, string> f, string key)
		{
			string v;
			return f.TryGetValue(key, out v) ? v : "";
		}

		string synchronize(Dictionary<string, string> f)
		{
			string action = get(f, "action");
			if (action == "ping") return "{\"result\":0}";
			if (action == "register") {
				// The posted data is the client's record with times relative to now.
				JsonObject data = parse(get(f, "data")) as JsonObject ?? new JsonObject();
				data["lastLifeTime"] = now() + L(data["lastLifeTime"]);
				data["lastLifeTimeFb"] = now() + L(data["lastLifeTimeFb"]);
				return answer(newPlayer(data), new JsonArray());
			}
			if (action == "synchronize") {
				long id;
				Player p;
				if (!long.TryParse(get(f, "user_id"), out id) || !players.TryGetValue(id, out p) || p.hash != get(f, "hash"))
					return "{\"result\":" + RESULT_NOT_REGISTERED + "}";
				// Every posted history id is answered as applied; one applied before is not applied again.
				JsonArray ids = new JsonArray();
				foreach (JsonNode a in parse(get(f, "history")) as JsonArray ?? new JsonArray()) {
					apply(p, (JsonObject)a, get(f, "device_hash"));
					ids.Add(L(a["id"]));
				}
				if (parse(get(f, "stats")) is JsonObject stats) p.data["stats"] = stats;
				return answer(p, ids);
			}
			return null;
		}

		string actions(Dictionary<string, string> f)
		{
			Player p;
			if (!sessions.TryGetValue(get(f, "sid"), out p))
				return "{\"result\":" + RESULT_NOT_REGISTERED + ",\"message\":\"unknown session\",\"responses\":[]}";
			JsonArray responses = new JsonArray();
			foreach (JsonNode a in parse(get(f, "actions")) as JsonArray ?? new JsonArray())
				responses.Add(apply(p, (JsonObject)a, get(f, "device_hash")));
			return new JsonObject { ["result"] = RESULT_OK, ["message"] = "", ["responses"] = responses }.ToJsonString(relaxed);
		}

		Player newPlayer(JsonObject data)
		{
			Player p = new Player { id = nextUserId++, hash = Guid.NewGuid().ToString("N"), data = data };
			data["userId"] = p.id;
			data["authHash"] = p.hash;
			foreach (JsonNode m in seedMessages)
				p.messages.Add(message(L(m["from"]), (int)L(m["type"])));
			players[p.id] = p;
			return p;
		}

		// A synchronize answer (SyncResult): the stored data with times relative to now, a new session.
		string answer(Player p, JsonArray appliedIds)
		{
			renewChallenge(p);
			checkSections(p);
			string sid = Guid.NewGuid().ToString("N");
			sessions[sid] = p;
			JsonObject d = (JsonObject)p.data.DeepClone();
			d["lastLifeTime"] = L(d["lastLifeTime"]) - now();
			d["lastLifeTimeFb"] = L(d["lastLifeTimeFb"]) - now();
			// The reward the next map rescue gets, as its last answer gave it.
			d["mapRescueRewardType"] = p.rescueType;
			d["mapRescueRewardParam"] = p.rescueParam;
			return new JsonObject { ["result"] = RESULT_OK, ["sessionId"] = sid, ["gameSessionId"] = ++p.gameSession,
				["highestLevelId"] = highestLevelId, ["data"] = d, ["serverParams"] = serverParams.DeepClone(),
				["localHistory"] = appliedIds, ["friends"] = friends(p), ["messages"] = messages(p) }.ToJsonString(relaxed);
		}

		static long now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
