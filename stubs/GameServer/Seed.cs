// Stand-in for the game's server: its players, the seed file and the game data it reads.
//
// Seed file (JSON, every key optional):
// {
//   "facebook": {"id": "fb100", "firstName": "Pat", "lastName": "Doe", "email": "pat@example.com",
//                "invitable": ["Cy Park"]},
//   "friends": [{"userId": 501, "name": "Ann Lee", "fbUid": "fb501",
//                "levels": [{"id": 101, "stars": 3, "score": 5200}]}],
//   "messages": [{"from": 501, "type": 1}],
//   "highestLevelId": 301,
//   "serverParams": {"wheelDelayTime": [900]}
// }
// facebook: the profile the host hands to Prime31.FacebookCombo.SetProfile, and the web player's;
// invitable: the names of its friends who don't play, whom the game may invite.
// friends: the profile's friends with their level results; a player sees them (and the messages) once
// linked to Facebook (ACTION_FACEBOOK_UPDATE, or the web start). messages: from a friend's userId, type
// a MESSAGE_TYPE_* (1 life sent, 2 life asked for, 4 unlock help asked for, 8 life sent as asked); each
// player starts with them. highestLevelId: answered at sync (a level above the game's last announces new
// levels). serverParams: answered at sync as is (SyncServerParameters keys, lists of variants).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	class Player
	{
		public long id;
		public string hash;
		// The game's GameData record, times absolute.
		public JsonObject data;
		public int gameSession;
		// Device hash + ":" + action id of every action applied.
		public readonly HashSet<string> applied = new HashSet<string>();
		public readonly List<JsonObject> messages = new List<JsonObject>();
		// Friend → MESSAGE_TYPE_* bits sent on day sentDay.
		public readonly Dictionary<long, int> sent = new Dictionary<long, int>();
		public long sentDay;
		// Section → friends who helped unlock it.
		public readonly Dictionary<int, List<long>> helpers = new Dictionary<int, List<long>>();
		// The reward answered for the next map rescue; the first is the game's first (10 coins).
		public int rescueType = 1, rescueParam = 10;
		// The reward of the last wheel answered, paid when the client reports its spin.
		public int wheelType, wheelParam;
		public bool fbCoins;
	}

	public partial class Server
	{
		public string FacebookId { get; private set; }
		public string FacebookFirstName { get; private set; }
		public string FacebookLastName { get; private set; }
		public string FacebookEmail { get; private set; }
		public List<string> FacebookInvitable { get; } = new List<string>();

		readonly List<JsonObject> seedFriends = new List<JsonObject>();
		JsonArray seedMessages = new JsonArray();
		int highestLevelId;
		JsonNode serverParams = new JsonObject();
		int nextMessageId = 1;

		// From the catalog: powerup id → {cost, buyAmount}; levels in map order as {id, sectionId};
		// section id → unlockStars; store item id → {amount + free, type}.
		readonly Dictionary<int, int[]> powerups = new Dictionary<int, int[]>();
		readonly Dictionary<int, int[]> iaps = new Dictionary<int, int[]>();
		readonly List<int[]> levels = new List<int[]>();
		readonly Dictionary<int, int> sectionStars = new Dictionary<int, int>();

		void loadSeed(string path)
		{
			if (path == null) return;
			JsonObject s = (JsonObject)JsonNode.Parse(File.ReadAllText(path));
			if (s["facebook"] is JsonObject fb) {
				FacebookId = S(fb["id"]);
				FacebookFirstName = S(fb["firstName"]);
				FacebookLastName = S(fb["lastName"]);
				FacebookEmail = S(fb["email"]);
				foreach (JsonNode n in list(fb["invitable"])) FacebookInvitable.Add(S(n));
			}
			foreach (JsonNode f in list(s["friends"])) seedFriends.Add((JsonObject)f);
			seedMessages = list(s["messages"]);
			highestLevelId = (int)L(s["highestLevelId"]);
			if (s["serverParams"] is JsonObject sp) serverParams = sp;
		}

		void loadCatalog(string path)
		{
			if (!File.Exists(path)) return;
			JsonNode c = JsonNode.Parse(File.ReadAllText(path));
			foreach (JsonNode p in list(c["powerups"])) powerups[(int)L(p["id"])] = new int[] { (int)L(p["cost"]), (int)L(p["buyAmount"]) };
			foreach (JsonNode l in list(c["levels"])) {
				int id = (int)L(l["id"]);
				levels.Add(new int[] { id, l["sectionId"] != null ? (int)L(l["sectionId"]) : id / 100 });
			}
			foreach (JsonNode s in list(c["sections"])) sectionStars[(int)L(s["id"])] = (int)L(s["unlockStars"]);
			foreach (JsonNode i in list(c["iapItems"])) iaps[(int)L(i["id"])] = new int[] { (int)(L(i["amount"]) + L(i["free"])), (int)L(i["type"]) };
		}

		bool linked(Player p)
		{
			return S(p.data["fbuid"]) != "";
		}

		JsonObject message(long from, int type)
		{
			JsonObject f = seedFriends.Find(x => L(x["userId"]) == from);
			return new JsonObject { ["messageId"] = nextMessageId++, ["senderId"] = from, ["senderFbUid"] = f == null ? "" : S(f["fbUid"]),
				["senderName"] = f == null ? "" : firstName(f), ["type"] = type, ["param"] = 0 };
		}

		static string firstName(JsonObject f)
		{
			return S(f["name"]).Split(' ')[0];
		}

		// FriendData list; sendMessageValue holds the message types sent to the friend today.
		JsonArray friends(Player p)
		{
			JsonArray a = new JsonArray();
			if (!linked(p)) return a;
			Dictionary<long, int> sent = sentToday(p);
			foreach (JsonObject f in seedFriends) {
				long id = L(f["userId"]);
				a.Add(new JsonObject { ["userId"] = id, ["fbUid"] = S(f["fbUid"]), ["firstName"] = firstName(f), ["fullName"] = S(f["name"]),
					["sendMessageValue"] = sent.ContainsKey(id) ? sent[id] : 0, ["levels"] = (f["levels"] ?? new JsonArray()).DeepClone() });
			}
			return a;
		}

		JsonArray messages(Player p)
		{
			JsonArray a = new JsonArray();
			if (linked(p))
				foreach (JsonObject m in p.messages) a.Add(m.DeepClone());
			return a;
		}

		Dictionary<long, int> sentToday(Player p)
		{
			if (p.sentDay != now() / 86400) {
				p.sent.Clear();
				p.sentDay = now() / 86400;
			}
			return p.sent;
		}

		// Counts a message of that type as sent to the friend today.
		void recordSent(Player p, long friend, int type)
		{
			Dictionary<long, int> sent = sentToday(p);
			sent[friend] = (sent.ContainsKey(friend) ? sent[friend] : 0) | type;
		}

		//
		//  JSON helpers
		//

		static readonly JsonSerializerOptions relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		static JsonNode parse(string s)
		{
			try { return string.IsNullOrEmpty(s) ? null : JsonNode.Parse(s); } catch (JsonException) { return null; }
		}

		static JsonArray list(JsonNode n)
		{
			return n as JsonArray ?? new JsonArray();
		}

		static long L(JsonNode n)
		{
			long v;
			double d;
			string s = n == null ? "" : n.ToJsonString().Trim('"');
			if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return v;
			return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (long)d : 0;
		}

		static string S(JsonNode n)
		{
			string s;
			return n is JsonValue v && v.TryGetValue(out s) ? s : "";
		}

		static bool B(JsonNode n, bool def)
		{
			string s = n == null ? "" : n.ToJsonString().Trim('"');
			return s == "true" || s == "1" ? true : s == "false" || s == "0" ? false : def;
		}
	}
}
