// Stand-in for the game's server: the actions. Each posted action (ActionData JSON, timeParam1 relative
// to now) is answered with its id; its effect on the stored data follows what the client did locally
// when it queued it, so a sync never undoes it.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		// The protocol's numbers (the game's Constants).
		const int ACTION_LEVEL_STARTED = 1, ACTION_INCREMENT_TRIES = 2, ACTION_POWERUP_BOUGHT = 3, ACTION_POWERUP_USED = 4,
			ACTION_MESSAGE_SENT = 5, ACTION_MESSAGE_ACKNOWLEDGED = 6, ACTION_REFRESH_MESSAGES = 7, ACTION_FACEBOOK_UPDATE = 9,
			ACTION_FACEBOOK_LOG_OUT = 10, ACTION_SETTINGS_UPDATE = 11, ACTION_UNLOCK_SECTION_COINS = 12,
			ACTION_UNSTUCK_LEVEL_COINS = 13, ACTION_GET_WHEEL = 14, ACTION_INIT_DAILY_CHALLENGE = 15,
			ACTION_UPDATE_DAILY_CHALLENGE = 16, ACTION_FINISH_DAILY_CHALLENGE = 17, ACTION_MAP_RESCUE_COMPLETED = 18,
			ACTION_UPDATE_EMAIL = 19, ACTION_ANALYTICS_EVENT = 20, ACTION_LEVEL_DONE = 21, ACTION_STARTER_PACK_UPDATE = 22,
			ACTION_EARN_GIFT_COINS = 23;
		const int MESSAGE_TYPE_LIFE_SEND = 1, MESSAGE_TYPE_LIFE_ASK = 2, MESSAGE_TYPE_UNLOCK = 4, MESSAGE_TYPE_LIFE_SEND_ASKED = 8;
		const int REWARD_COINS = 1, REWARD_LIVES = 2, REWARD_POWERUPS = 3;
		const int POWERUP_BOMB = 1, POWERUP_CROSS = 2, POWERUP_TRIDENT = 4, POWERUP_TURNS_WHEEL = 12;
		const int MAX_LIVES = 5, LIVES_UPDATE_TIME = 1800, DAILY_CHALLENGE_LENGTH = 86400, DAILY_CHALLENGE_COLLECT_FISH_TYPE = 2;
		const int UNLOCK_SECTION_COINS = 100, UNSTUCK_LEVEL_COINS = 30, FACEBOOK_CONNECT_COINS = 100, NUM_SECTION_UNLOCK_FRIENDS = 3;
		const int IAP_TYPE_STARTER = 2, EARN_GIFT_COINS = 20;

		// The wheel's items, also the rewards of daily challenges and map rescues: {REWARD_*, param}.
		static readonly int[][] prizes = {
			new[] { REWARD_COINS, 10 }, new[] { REWARD_LIVES, 1 }, new[] { REWARD_POWERUPS, POWERUP_BOMB }, new[] { REWARD_COINS, 25 },
			new[] { REWARD_POWERUPS, POWERUP_CROSS }, new[] { REWARD_LIVES, 2 }, new[] { REWARD_POWERUPS, POWERUP_TRIDENT }, new[] { REWARD_COINS, 50 } };
		// Daily challenge tasks: {DAILY_CHALLENGE_*, paramProgress}.
		static readonly int[][] tasks = {
			new[] { 1, 3 }, new[] { DAILY_CHALLENGE_COLLECT_FISH_TYPE, 40 }, new[] { 3, 2 }, new[] { 4, 2 },
			new[] { 7, 2 }, new[] { 8, 5 }, new[] { 9, 20000 }, new[] { 10, 2 } };

		// Applies a (not yet applied) action and answers its ActionResponse.
		JsonObject apply(Player p, JsonObject a, string device)
		{
			long id = L(a["id"]);
			int i1 = (int)L(a["intParam1"]), i2 = (int)L(a["intParam2"]), i3 = (int)L(a["intParam3"]);
			long l1 = L(a["longParam1"]);
			string s1 = S(a["stringParam1"]);
			long t = now() + L(a["timeParam1"]);
			JsonObject d = p.data;
			JsonObject r = new JsonObject { ["id"] = id, ["intParam1"] = 0, ["intParam2"] = 0, ["stringParam1"] = "",
				["stringParam2"] = "", ["longParam1"] = 0, ["intList"] = new JsonArray() };
			bool fresh = p.applied.Add(device + ":" + id);
			switch ((int)L(a["action"])) {
				case ACTION_LEVEL_STARTED:
					if (!fresh) break;
					regenerate(d, t);
					if (L(d["lives"]) == MAX_LIVES) d["lastLifeTime"] = t;
					d["lives"] = Math.Max(0, L(d["lives"]) - 1);
					break;
				case ACTION_INCREMENT_TRIES:
					if (fresh) add(level(d, i1), "tries", 1);
					break;
				case ACTION_LEVEL_DONE:
					// A won level: intParam1 level, intParam2 score, intParam3 stars; the best are kept and
					// the level's tutorial (if it has one) counts as done, as the board marks it.
					if (!fresh) break;
					JsonObject lv = level(d, i1);
					lv["score"] = Math.Max(L(lv["score"]), i2);
					lv["stars"] = Math.Max(L(lv["stars"]), i3);
					addToList(d, "tutorials", i1);
					break;
				case ACTION_POWERUP_BOUGHT:
					int[] price;
					if (fresh && powerups.TryGetValue(i1, out price)) {
						add(d, "coins", -price[0]);
						add(powerup(d, i1), "amount", price[1]);
					}
					break;
				case ACTION_POWERUP_USED:
					if (fresh) powerup(d, i1)["amount"] = Math.Max(0, L(powerup(d, i1)["amount"]) - 1);
					break;
				case ACTION_MESSAGE_SENT:
					// intParam1 type, longParam1 friend; a friend asked for a life sends one, asked for
					// help helps unlock the next section.
					if (!fresh || !seedFriends.Exists(x => L(x["userId"]) == l1)) break;
					recordSent(p, l1, i1);
					if (i1 == MESSAGE_TYPE_LIFE_ASK) p.messages.Add(message(l1, MESSAGE_TYPE_LIFE_SEND_ASKED));
					int locked = lockedLevel(d);
					if (i1 == MESSAGE_TYPE_UNLOCK && locked >= 0) {
						List<long> h = helpersOf(p, levels[locked][1]);
						if (!h.Contains(l1)) h.Add(l1);
					}
					break;
				case ACTION_MESSAGE_ACKNOWLEDGED:
					// intParam1 message, intParam2 1 if accepted: an accepted life counts below the maximum, an
					// accepted ask from a friend sends that friend a life.
					JsonObject m = p.messages.Find(x => L(x["messageId"]) == i1);
					if (m == null) break;
					p.messages.Remove(m);
					long type = L(m["type"]), from = L(m["senderId"]);
					if (i2 == 1 && type == MESSAGE_TYPE_LIFE_ASK && seedFriends.Exists(x => L(x["userId"]) == from))
						recordSent(p, from, MESSAGE_TYPE_LIFE_SEND);
					if (i2 == 1 && (type == MESSAGE_TYPE_LIFE_SEND || type == MESSAGE_TYPE_LIFE_SEND_ASKED)) {
						regenerate(d, t);
						if (L(d["lives"]) < MAX_LIVES) add(d, "lives", 1);
					}
					break;
				case ACTION_REFRESH_MESSAGES:
					// RefreshMessagesResult.
					checkSections(p);
					r["stringParam1"] = new JsonObject { ["messages"] = messages(p), ["friends"] = friends(p),
						["sectionUnlockFriends"] = new JsonArray(helpersNow(p).ConvertAll(x => (JsonNode)x).ToArray()),
						["unlockedSections"] = (d["unlockedSections"] ?? new JsonArray()).DeepClone() }.ToJsonString(relaxed);
					break;
				case ACTION_FACEBOOK_UPDATE:
					// Facebook id, first name, full name, e-mail; the first link earns its coins, answered
					// in intParam1.
					d["fbuid"] = s1;
					d["firstName"] = S(a["stringParam2"]);
					d["fullName"] = S(a["stringParam3"]);
					if (S(a["stringParam4"]) != "") d["email"] = S(a["stringParam4"]);
					if (!p.fbCoins) {
						add(d, "coins", FACEBOOK_CONNECT_COINS);
						r["intParam1"] = FACEBOOK_CONNECT_COINS;
					}
					p.fbCoins = true;
					break;
				case ACTION_FACEBOOK_LOG_OUT:
					d["fbuid"] = "";
					d["firstName"] = "";
					d["fullName"] = "";
					break;
				case ACTION_SETTINGS_UPDATE:
					if (parse(s1) is JsonObject settings) d["settings"] = settings;
					break;
				case ACTION_UNLOCK_SECTION_COINS:
					int next = lockedLevel(d);
					if (!fresh || next < 0) break;
					add(d, "coins", -UNLOCK_SECTION_COINS);
					addToList(d, "unlockedSections", levels[next][1]);
					break;
				case ACTION_UNSTUCK_LEVEL_COINS:
					if (fresh) add(d, "coins", -UNSTUCK_LEVEL_COINS);
					break;
				case ACTION_GET_WHEEL:
					// GameDataWheel; the out-of-turns spin gives extra turns (slot 0 then shows them).
					JsonArray items = new JsonArray();
					foreach (int[] w in prizes) items.Add(new JsonObject { ["type"] = w[0], ["param"] = w[1] });
					int[] prize = prizes[random.Next(prizes.Length)];
					p.wheelType = prize[0];
					p.wheelParam = prize[1];
					r["stringParam1"] = new JsonObject { ["isDone"] = false, ["validTo"] = now() + DAILY_CHALLENGE_LENGTH, ["items"] = items,
						["rewardType"] = prize[0], ["rewardParam"] = prize[1], ["endGameRewardType"] = REWARD_POWERUPS,
						["endGameRewardParam"] = POWERUP_TURNS_WHEEL }.ToJsonString(relaxed);
					break;
				case ACTION_INIT_DAILY_CHALLENGE:
					JsonObject c = challenge(d);
					c["isRunning"] = true;
					c["validTo"] = t + DAILY_CHALLENGE_LENGTH;
					break;
				case ACTION_UPDATE_DAILY_CHALLENGE:
					c = challenge(d);
					c["item1"]["progress"] = i1;
					c["item2"]["progress"] = i2;
					c["item3"]["progress"] = i3;
					break;
				case ACTION_FINISH_DAILY_CHALLENGE:
					c = challenge(d);
					if (B(c["isDone"], true)) break;
					c["isDone"] = true;
					reward(d, (int)L(c["rewardType"]), (int)L(c["rewardParam"]));
					break;
				case ACTION_MAP_RESCUE_COMPLETED:
					// intParam1 level; the reward answered before is the one the client showed, and the
					// answer (intParam1 type, intParam2 param) is the next one.
					if (fresh) {
						addToList(d, "mapRescueLevels", i1);
						reward(d, p.rescueType, p.rescueParam);
						int[] nextPrize = prizes[random.Next(prizes.Length)];
						p.rescueType = nextPrize[0];
						p.rescueParam = nextPrize[1];
					}
					r["intParam1"] = p.rescueType;
					r["intParam2"] = p.rescueParam;
					break;
				case ACTION_UPDATE_EMAIL:
					d["email"] = s1;
					break;
				case ACTION_ANALYTICS_EVENT:
					// The events reporting a credit (stringParam1 the name, stringParam2 the details): a paid
					// store item, intParam1 (the starter pack also fills the lives and ends its offer), and a
					// wheel spin, paid with the reward answered last (the out-of-moves spin gives turns only).
					int[] iap;
					if (fresh && s1 == "IAPBought" && iaps.TryGetValue(i1, out iap)) {
						add(d, "coins", iap[0]);
						if (iap[1] == IAP_TYPE_STARTER) {
							d["lives"] = MAX_LIVES;
							d["starterPack"] = -1;
						}
					}
					if (fresh && s1 == "WheelSpin" && S(parse(S(a["stringParam2"]))?["referrer"]) != "out_of_moves")
						reward(d, p.wheelType, p.wheelParam);
					break;
				case ACTION_STARTER_PACK_UPDATE:
					// intParam1: the offer's state as the client's GameManager.StarterPack.
					if (fresh) d["starterPack"] = i1;
					break;
				case ACTION_EARN_GIFT_COINS:
					if (fresh) add(d, "coins", EARN_GIFT_COINS);
					break;
			}
			return r;
		}

		// One life per LIVES_UPDATE_TIME since lastLifeTime up to the maximum, as the client counts them.
		static void regenerate(JsonObject d, long t)
		{
			long last = L(d["lastLifeTime"]);
			long back = Math.Min((t - last) / LIVES_UPDATE_TIME, MAX_LIVES - L(d["lives"]));
			if (back <= 0) return;
			add(d, "lives", back);
			d["lastLifeTime"] = last + back * LIVES_UPDATE_TIME;
		}

		// As the client's RewardContScript: coins, lives up to the maximum, or one powerup.
		void reward(JsonObject d, int type, int param)
		{
			if (type == REWARD_COINS) add(d, "coins", param);
			else if (type == REWARD_LIVES) {
				regenerate(d, now());
				d["lives"] = Math.Max(L(d["lives"]), Math.Min(MAX_LIVES, L(d["lives"]) + param));
			}
			else if (type == REWARD_POWERUPS && powerups.ContainsKey(param)) add(powerup(d, param), "amount", 1);
		}

		// A new challenge, not started, once the last one has run out (a first install's is done).
		void renewChallenge(Player p)
		{
			JsonObject c = p.data["challenge"] as JsonObject;
			if (c != null && !(B(c["isRunning"], true) && L(c["validTo"]) <= now())) return;
			List<int[]> pool = new List<int[]>(tasks);
			int[] prize = prizes[random.Next(prizes.Length)];
			c = new JsonObject { ["validTo"] = 0, ["isRunning"] = false, ["isDone"] = false, ["rewardType"] = prize[0], ["rewardParam"] = prize[1] };
			for (int i = 1; i <= 3; i++) {
				int[] task = pool[random.Next(pool.Count)];
				pool.Remove(task);
				c["item" + i] = new JsonObject { ["type"] = task[0], ["paramType"] = task[0] == DAILY_CHALLENGE_COLLECT_FISH_TYPE ? random.Next(1, 7) : 0,
					["paramProgress"] = task[1], ["progress"] = 0 };
			}
			p.data["challenge"] = c;
		}

		JsonObject challenge(JsonObject d)
		{
			JsonObject c = d["challenge"] as JsonObject;
			if (c == null) d["challenge"] = c = new JsonObject();
			for (int i = 1; i <= 3; i++)
				if (!(c["item" + i] is JsonObject)) c["item" + i] = new JsonObject();
			return c;
		}

		//
		//  Sections, as the client's GameManager.CheckSectionUnlock
		//

		// Index of the first level, in map order, whose section is locked; -1 when all are open.
		int lockedLevel(JsonObject d)
		{
			for (int i = 0; i < levels.Count; i++)
				if (levels[i][1] != levels[0][1] && !contains(d["unlockedSections"], levels[i][1])) return i;
			return -1;
		}

		void checkSections(Player p)
		{
			JsonObject d = p.data;
			int i = lockedLevel(d);
			if (i <= 0 || !sectionStars.ContainsKey(levels[i][1])) return;
			long stars = 0, previous = 0;
			foreach (JsonNode l in list(d["levels"])) {
				stars += L(l["stars"]);
				if (L(l["id"]) == levels[i - 1][0]) previous = L(l["stars"]);
			}
			if (previous > 0
				&& (stars >= sectionStars[levels[i][1]] || helpersOf(p, levels[i][1]).Count >= NUM_SECTION_UNLOCK_FRIENDS))
				addToList(d, "unlockedSections", levels[i][1]);
		}

		List<long> helpersOf(Player p, int section)
		{
			if (!p.helpers.ContainsKey(section)) p.helpers[section] = new List<long>();
			return p.helpers[section];
		}

		// The friends who helped with the section now locked.
		List<long> helpersNow(Player p)
		{
			int i = lockedLevel(p.data);
			return i < 0 ? new List<long>() : helpersOf(p, levels[i][1]);
		}

		//
		//  Data record helpers
		//

		static JsonObject level(JsonObject d, int id)
		{
			return entry(d, "levels", id, "stars", "score", "tries");
		}

		static JsonObject powerup(JsonObject d, int id)
		{
			return entry(d, "powerups", id, "amount");
		}

		// The list's object with this id, added with zero fields when missing.
		static JsonObject entry(JsonObject d, string key, int id, params string[] fields)
		{
			JsonArray a = d[key] as JsonArray;
			if (a == null) d[key] = a = new JsonArray();
			foreach (JsonNode n in a)
				if (L(n["id"]) == id) return (JsonObject)n;
			JsonObject e = new JsonObject { ["id"] = id };
			foreach (string f in fields) e[f] = 0;
			a.Add(e);
			return e;
		}

		static void add(JsonObject o, string key, long v)
		{
			o[key] = L(o[key]) + v;
		}

		static bool contains(JsonNode a, int v)
		{
			foreach (JsonNode n in list(a))
				if (L(n) == v) return true;
			return false;
		}

		static void addToList(JsonObject d, string key, int v)
		{
			if (!(d[key] is JsonArray)) d[key] = new JsonArray();
			if (!contains(d[key], v)) ((JsonArray)d[key]).Add(v);
		}
	}
}
