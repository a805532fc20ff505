/*
 * Holds the game's fixed ids and limits, and the data tables read from the JSON asset
 * Resources/Constants. Every public getter calls load first. load parses the asset on the first
 * call, fills all the static tables and returns at once on later calls. Keyed tables are built by
 * table<T>, which creates each row, reads its id, lets a lambda fill the other fields and files
 * the row by id. Levels are also kept in file order, and each one is linked to the level read
 * before it. A key missing from the JSON takes the default written at the place it is read, so the
 * order of some reads matters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Game constants and the game's data: levels, tile objects, powerups, sections, shop items,
/// difficulties and translations. The data is read once, on first use, from Resources/Constants.
/// </summary>
public class Constants {

	public const string VERSION = "1.0.0";
	public const string PLATFORM_GOOGLE = "google";
	public const string PLATFORM_AMAZON = "amazon";
	// Compared with BuildInfo.ANDROID_VERSION, whose default 0 is the Google build.
	public const int ANDROID_VERSION_AMAZON = 2;
	public const int LANGUAGE_ENGLISH = 1;

	// Level ids are section * 100 + n, so the first level is 101.
	public const int FIRST_LEVEL = 101;
	public const int MAX_LIVES = 5;
	public const int LIVES_UPDATE_TIME = 1800;
	// Stored stars above MIN_STARS count as completed; below MIN_STARS_CLEARED as not yet cleared.
	public const int MIN_STARS = 0;
	public const int MIN_STARS_CLEARED = 1;

	public const int MAX_BOARD_WIDTH = 9;
	public const int MAX_BOARD_HEIGHT = 9;
	public const int MAX_MATCHABLES_COUNT = 6;
	// Outside 0 (random colour) and the colours 1..MAX_MATCHABLES_COUNT.
	public const int TILE_PARAM_MATCHABLE_ANY = 100;

	// Tile object ids: main, background and foreground ids are distinct from each other.
	public const int MAIN_TILE_OBJECT_EMPTY = 0;
	public const int MAIN_TILE_OBJECT_MATCHABLE = 1;
	public const int MAIN_TILE_OBJECT_MATCHABLE_INK = 2;
	public const int MAIN_TILE_OBJECT_EMPTY_FALL_THROUGH = 3;
	public const int MAIN_TILE_OBJECT_NONE = 4;
	public const int MAIN_TILE_OBJECT_ANEMONE = 5;
	public const int MAIN_TILE_OBJECT_BARRELS = 6;
	public const int MAIN_TILE_OBJECT_BUBBLE = 7;
	public const int MAIN_TILE_OBJECT_CAGE = 8;
	public const int MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_MOBILE = 9;
	public const int MAIN_TILE_OBJECT_CAPTURED_MATCHABLE_STATIC = 10;
	public const int MAIN_TILE_OBJECT_CHAMELEON_FISH = 11;
	public const int MAIN_TILE_OBJECT_CHEST = 12;
	public const int MAIN_TILE_OBJECT_CORAL = 13;
	public const int MAIN_TILE_OBJECT_FISHBOWL = 14;
	public const int MAIN_TILE_OBJECT_JOKER_FISH = 15;
	public const int MAIN_TILE_OBJECT_KEY = 16;
	public const int MAIN_TILE_OBJECT_OYSTER = 17;
	public const int MAIN_TILE_OBJECT_PADLOCK = 18;
	public const int MAIN_TILE_OBJECT_PEARL_BIG = 19;
	public const int MAIN_TILE_OBJECT_PEARL_SMALL = 20;
	public const int MAIN_TILE_OBJECT_PIG = 21;
	public const int MAIN_TILE_OBJECT_PIRANHA = 22;
	public const int MAIN_TILE_OBJECT_SHARK = 23;
	public const int MAIN_TILE_OBJECT_SHEEP = 24;
	public const int MAIN_TILE_OBJECT_TURTLE = 25;
	public const int MAIN_TILE_OBJECT_BOSS_S1 = 31;
	public const int MAIN_TILE_OBJECT_BOSS_S2 = 32;
	public const int MAIN_TILE_OBJECT_BOSS_S3 = 33;
	public const int MAIN_TILE_OBJECT_BOSS_S4 = 34;
	public const int MAIN_TILE_OBJECT_BOSS_S5 = 35;
	public const int MAIN_TILE_OBJECT_BOSS_S6 = 36;
	public const int MAIN_TILE_OBJECT_BOSS_S7 = 37;
	public const int MAIN_TILE_OBJECT_BOSS_S8 = 38;
	public const int BACKGROUND_TILE_OBJECT_EMPTY = 50;
	public const int BACKGROUND_TILE_OBJECT_SEAWEED = 51;
	public const int FOREGROUND_TILE_OBJECT_EMPTY = 60;
	public const int FOREGROUND_TILE_OBJECT_ICE = 61;

	public const int TILE_OBJECT_TYPE_SINGLE = 1;
	/// <summary>
	/// readTileObjects gives SINGLE to any row that has no objectType.
	/// </summary>
	public const int TILE_OBJECT_TYPE_COMPOSITE = 2;

	public const int GENERATOR_TILE_OBJECT_NONE = 0;
	public const int GENERATOR_TILE_OBJECT_TOP = 1;
	public const int GENERATOR_TILE_OBJECT_BOTTOM = 2;

	/// <summary>
	/// readLevel uses COLLECT for a level without victoryConditionType.
	/// </summary>
	public const int VICTORY_CONDITION_COLLECT = 1;
	public const int VICTORY_CONDITION_DEFEAT_BOSS = 2;
	public const int VICTORY_CONDITION_FEED_SHARK = 3;
	public const int VICTORY_CONDITION_MOVE_ITEMS_DOWN = 4;
	public const int VICTORY_CONDITION_RESCUE_BUBBLE = 5;
	public const int VICTORY_CONDITION_RESCUE_MATCHABLES = 6;

	// When the next item is released; 0 means the level generates nothing.
	public const int GENERATE_ITEMS_TYPE_GAME_START_PARAMS = 1;
	public const int GENERATE_ITEMS_TYPE_EVERY_MATCHED_TILES = 2;
	public const int GENERATE_ITEMS_TYPE_EVERY_TURNS = 3;
	public const int GENERATE_ITEMS_TYPE_CUSTOM_DELAY = 4;
	public const int GENERATE_ITEMS_TYPE_MAX_NUM_ON_SCREEN = 5;
	// Where a released item is placed.
	public const int GENERATE_ITEMS_GENERATE_TYPE_GENERATORS = 1;
	public const int GENERATE_ITEMS_GENERATE_TYPE_RANDOM_ON_SCREEN = 2;
	public const int GENERATE_ITEMS_GENERATE_TYPE_SCREEN_BOTTOM = 3;
	public const int GENERATE_ITEMS_GENERATE_TYPE_SCREEN_BOTTOM_RANGE = 4;

	// 0 means the board does not scroll.
	public const int SCROLL_INITIAL_DIRECTION_BOT = 1;
	public const int SCROLL_TYPE_FOLLOW_REMOVING_OBJECT_TYPE = 1;
	public const int SCROLL_TYPE_FOLLOW_ITEMS_TO_BOT = 2;
	public const int SCROLL_TYPE_FOLLOW_ITEMS_TO_BOT_PAGED = 3;

	public const int HELP_DIRECTION_HORIZONTAL = 1;
	public const int HELP_DIRECTION_VERTICAL = 2;

	public const int DYNAMIC_DIFFICULTY_NOP = 0;
	public const int DYNAMIC_DIFFICULTY_HELP_WIN = 1;
	public const int DYNAMIC_DIFFICULTY_HELP_LOSE = 2;

	/// <summary>
	/// readLevel uses VERY_EASY when difficultyA is missing.
	/// </summary>
	public const int DIFFICULTY_VERY_EASY = 1;
	public const int DIFFICULTY_TUTORIAL = 2;
	public const int DIFFICULTY_CUSTOM = 3;

	// Powerup and booster ids, also used in object names such as "PowerupBig1".
	public const int POWERUP_BOMB = 1;
	public const int POWERUP_CROSS = 2;
	public const int POWERUP_FISHHOOKS = 3;
	public const int POWERUP_TRIDENT = 4;
	public const int POWERUP_TRIPLE_ROCKET = 5;
	public const int POWERUP_TURNS5 = 6;
	public const int POWERUP_TURNS3_BOOSTER = 7;
	public const int POWERUP_POTION_BOOSTER = 8;
	public const int POWERUP_ROCKET_COMBO_BOOSTER = 9;
	public const int POWERUP_CROSS_PLACE = 10;
	public const int POWERUP_TRIPLE_ROCKET_PLACE = 11;
	public const int POWERUP_TURNS_WHEEL = 12;
	public const int TURNS_WHEEL_POWERUP_AMOUNT = 3;

	// Server actions.
	public const int ACTION_LEVEL_STARTED = 1;
	public const int ACTION_INCREMENT_TRIES = 2;
	public const int ACTION_POWERUP_BOUGHT = 3;
	public const int ACTION_POWERUP_USED = 4;
	public const int ACTION_MESSAGE_SENT = 5;
	public const int ACTION_MESSAGE_ACKNOWLEDGED = 6;
	public const int ACTION_REFRESH_MESSAGES = 7;
	public const int ACTION_FRIENDS_UPDATE = 8;
	public const int ACTION_FACEBOOK_UPDATE = 9;
	public const int ACTION_FACEBOOK_LOG_OUT = 10;
	public const int ACTION_SETTINGS_UPDATE = 11;
	public const int ACTION_UNLOCK_SECTION_COINS = 12;
	public const int ACTION_UNSTUCK_LEVEL_COINS = 13;
	public const int ACTION_GET_WHEEL = 14;
	public const int ACTION_INIT_DAILY_CHALLENGE = 15;
	public const int ACTION_UPDATE_DAILY_CHALLENGE = 16;
	public const int ACTION_FINISH_DAILY_CHALLENGE = 17;
	public const int ACTION_MAP_RESCUE_COMPLETED = 18;
	public const int ACTION_UPDATE_EMAIL = 19;
	public const int ACTION_ANALYTICS_EVENT = 20;
	// A won level: intParam1 level id, intParam2 score, intParam3 stars (the server keeps the best).
	public const int ACTION_LEVEL_DONE = 21;
	// The starter pack offer's state, intParam1 as GameManager.StarterPack.
	public const int ACTION_STARTER_PACK_UPDATE = 22;
	// A watched free-coins video (EarnGiftsWindow's coins).
	public const int ACTION_EARN_GIFT_COINS = 23;
	public const int MAX_ACTIONS_QUEUE = 10;
	public const int RESULT_OK = 0;
	public const int RESULT_NOT_REGISTERED = 1;

	// Message types are bits: FriendData keeps the ones sent in one bit set.
	public const int MESSAGE_TYPE_LIFE_SEND = 1;
	/// <summary>
	/// The values are powers of two, so several fit in one int: a life send and an unlock together
	/// make 1 | 4 = 5.
	/// </summary>
	public const int MESSAGE_TYPE_LIFE_ASK = 2;
	public const int MESSAGE_TYPE_UNLOCK = 4;
	public const int MESSAGE_TYPE_LIFE_SEND_ASKED = 8;

	public const int DAILY_CHALLENGE_FLASHY_FISHIES = 1;
	public const int DAILY_CHALLENGE_COLLECT_FISH_TYPE = 2;
	public const int DAILY_CHALLENGE_USE_POWERUP = 3;
	public const int DAILY_CHALLENGE_USE_BOOSTER = 4;
	public const int DAILY_CHALLENGE_SEND_LIVES_FRIENDS = 5;
	public const int DAILY_CHALLENGE_CONNECT_FACEBOOK = 6;
	public const int DAILY_CHALLENGE_BEAT_LEVELS = 7;
	public const int DAILY_CHALLENGE_EARN_STARS = 8;
	public const int DAILY_CHALLENGE_GET_SCORE = 9;
	public const int DAILY_CHALLENGE_LOSE_LIVES = 10;
	public const int DAILY_CHALLENGE_INVITE_FRIENDS = 11;
	public const int DAILY_CHALLENGE_LENGTH = 86400;

	public const int REWARD_NONE = 0;
	public const int REWARD_COINS = 1;
	public const int REWARD_LIVES = 2;
	public const int REWARD_POWERUPS = 3;

	/// <summary>
	/// An iapItems row without a type is read as coins.
	/// </summary>
	public const int IAP_TYPE_COINS = 1;
	public const int IAP_TYPE_STARTER = 2;
	public const int IAP_ITEM_STARTER_PACK = 7;
	public const int FACEBOOK_CONNECT_COINS = 100;
	public const int UNLOCK_SECTION_COINS = 100;
	public const int UNSTUCK_LEVEL_COINS = 30;
	public const int NUM_SECTION_UNLOCK_FRIENDS = 3;

	// User ids of the player icons that stand for no one, an unknown friend or a made-up one.
	public const int USER_NONE = 0;
	public const int USER_UNKNOWN = -1;
	public const int USER_RANDOM1 = -2;
	public const int USER_RANDOM2 = -3;
	public const int USER_RANDOM3 = -4;

	public const int SETTINGS_AUDIO_MIN = 0;
	/// <summary>
	/// AudioMgr divides a volume setting by this maximum, so a stored 50 plays at 0.5.
	/// </summary>
	public const int SETTINGS_AUDIO_MAX = 100;
	// Colour codes written as "^%d" in texts.
	public const int TEXT_COLOR_NORMAL = 0;
	public const int TEXT_COLOR_HIGHLIGHT = 1;

	/// <summary>
	/// It has no fields; readTiles gives every cell a new empty list of these.
	/// </summary>
	public class TileObjectParam {
	}

	/// <summary>
	/// One cell of a level layer; param 0 on a matchable means a random colour.
	/// </summary>
	public class TileObject {
		public int id;
		public int param;
		public int param2;
		public bool generatedItem;
		public List<TileObjectParam> objectParams;

		/// <summary>
		/// readTiles always passes false for generatedItem.
		/// </summary>
		public TileObject(int id, int param, int param2, bool generatedItem, List<TileObjectParam> objectParams) {
			this.id = id;
			this.param = param;
			this.param2 = param2;
			this.generatedItem = generatedItem;
			this.objectParams = objectParams;
		}

		public TileObject Duplicate() {
			// The copy is shallow, so objectParams stays the same list in both the copy and the
			// original.
			return (TileObject)MemberwiseClone();
		}
	}

	/// <summary>
	/// The path of HexTile.Direction values from the base cell to one more cell of a composite.
	/// </summary>
	public class MainTileObjectTile {
		/// <summary>
		/// It is read by ints from a JSON array of numbers.
		/// </summary>
		public List<int> direction;
	}

	/// <summary>
	/// A row of a data table, kept by its id.
	/// </summary>
	public class Row {
		/// <summary>
		/// Read from "id", or 0 when missing. A later row with the same id replaces the earlier one
		/// in its table.
		/// </summary>
		public int id;
	}

	/// <summary>
	/// One row type serves the main, background and foreground tables alike, all read by
	/// readTileObjects.
	/// </summary>
	public class MainTileObject : Row {
		public int objectType;
		public int tileType;
		public bool isStatic;
		public List<MainTileObjectTile> otherTiles;
		public int score;
	}

	public class GenerateItemsInfoItem {
		public int id;
		public int param;
		public int param2;
		public int count;
		public int delay;
	}

	/// <summary>
	/// When generateItems is missing, type stays 0 and items stays empty.
	/// </summary>
	public class GenerateItemsInfo {
		public int type;
		public int typeParam;
		public int generateType;
		public int generateTypeParam1;
		public int generateTypeParam2;
		public List<GenerateItemsInfoItem> items = new List<GenerateItemsInfoItem>();
	}

	/// <summary>
	/// When scrollInfo is missing all four fields stay 0.
	/// </summary>
	public class ScrollInfo {
		public int initialDirection;
		public int scrollType;
		public int objectId;
		public int objectParam;
	}

	/// <summary>
	/// Read from a JSON array of at least three numbers in the order id, type, param.
	/// </summary>
	public class VictoryConditionParam {
		public int id;
		public int type;
		public int param;

		public VictoryConditionParam(int id, int type, int param) {
			this.id = id;
			this.type = type;
			this.param = param;
		}
	}

	/// <summary>
	/// A level; the A and B values are picked by GameUtils from the player's variant. Tile lists
	/// are row-major (y * width + x); a shorter list leaves the rest empty.
	/// </summary>
	public class Level {
		public int id;
		public int version;
		public string name;
		public int sectionId;
		/// <summary>
		/// Not read from the file: load sets it from the row before this one.
		/// </summary>
		public int previousLevelId;
		public int width;
		public int height;
		public int victoryConditionType;
		public List<VictoryConditionParam> victoryConditionParams;
		public int helpDirection;
		/// <summary>
		/// movesB, each B star score and the B difficulty fall back to their A values when missing
		/// from the file.
		/// </summary>
		public int movesA, movesB;
		public int star1ScoreA, star2ScoreA, star3ScoreA;
		public int star1ScoreB, star2ScoreB, star3ScoreB;
		public int difficultyA, difficultyParamA;
		public int difficultyB, difficultyParamB;
		/// <summary>
		/// Stays null, not empty, when the file has no matchables list; the same holds for
		/// matchablesDisableBonuses.
		/// </summary>
		public List<int> matchables;
		public List<int> matchablesDisableBonuses;
		public List<TileObject> mainTiles;
		public List<TileObject> backgroundTiles;
		public List<TileObject> foregroundTiles;
		public List<int> generators;
		public GenerateItemsInfo generateItems;
		public ScrollInfo scrollInfo;

		/// <summary>
		/// A copy whose own values may be changed; the lists and holders stay shared.
		/// </summary>
		public Level Duplicate() {
			// Setting movesA on the copy leaves the table's level unchanged, but adding to the
			// copy's mainTiles also changes the original's list.
			return (Level)MemberwiseClone();
		}
	}

	/// <summary>
	/// New moves, star scores and difficulty of a level, sent by the server and kept by
	/// MobilePrefs with the same keys.
	/// </summary>
	public class LevelUpdate : JSerializable {
		public int id;
		public int version;
		public int movesA, movesB;
		public int star1ScoreA, star2ScoreA, star3ScoreA;
		public int star1ScoreB, star2ScoreB, star3ScoreB;
		public int difficultyA, difficultyParamA;
		public int difficultyB, difficultyParamB;

		/// <summary>
		/// An explicit interface member, so it is reached only through a JSerializable reference.
		/// Its keys are the ones Deserialize reads.
		/// </summary>
		string JSerializable.Serialize() {
			return "{\"id\":" + Json.Serialize(id) + ",\"version\":" + Json.Serialize(version)
				+ ",\"movesA\":" + Json.Serialize(movesA) + ",\"movesB\":" + Json.Serialize(movesB)
				+ ",\"star1ScoreA\":" + Json.Serialize(star1ScoreA) + ",\"star2ScoreA\":" + Json.Serialize(star2ScoreA)
				+ ",\"star3ScoreA\":" + Json.Serialize(star3ScoreA) + ",\"star1ScoreB\":" + Json.Serialize(star1ScoreB)
				+ ",\"star2ScoreB\":" + Json.Serialize(star2ScoreB) + ",\"star3ScoreB\":" + Json.Serialize(star3ScoreB)
				+ ",\"difficultyA\":" + Json.Serialize(difficultyA) + ",\"difficultyParamA\":" + Json.Serialize(difficultyParamA)
				+ ",\"difficultyB\":" + Json.Serialize(difficultyB) + ",\"difficultyParamB\":" + Json.Serialize(difficultyParamB) + "}";
		}

		/// <summary>
		/// Any missing key gives 0. A val that is not a JSON object makes the cast throw
		/// InvalidCastException.
		/// </summary>
		public static LevelUpdate Deserialize(object val) {
			Dictionary<string, object> d = (Dictionary<string, object>)val;
			LevelUpdate l = new LevelUpdate();
			l.id = Json.Deserializer.SafeInt(d, "id", 0);
			l.version = Json.Deserializer.SafeInt(d, "version", 0);
			l.movesA = Json.Deserializer.SafeInt(d, "movesA", 0);
			l.movesB = Json.Deserializer.SafeInt(d, "movesB", 0);
			l.star1ScoreA = Json.Deserializer.SafeInt(d, "star1ScoreA", 0);
			l.star2ScoreA = Json.Deserializer.SafeInt(d, "star2ScoreA", 0);
			l.star3ScoreA = Json.Deserializer.SafeInt(d, "star3ScoreA", 0);
			l.star1ScoreB = Json.Deserializer.SafeInt(d, "star1ScoreB", 0);
			l.star2ScoreB = Json.Deserializer.SafeInt(d, "star2ScoreB", 0);
			l.star3ScoreB = Json.Deserializer.SafeInt(d, "star3ScoreB", 0);
			l.difficultyA = Json.Deserializer.SafeInt(d, "difficultyA", 0);
			l.difficultyParamA = Json.Deserializer.SafeInt(d, "difficultyParamA", 0);
			l.difficultyB = Json.Deserializer.SafeInt(d, "difficultyB", 0);
			l.difficultyParamB = Json.Deserializer.SafeInt(d, "difficultyParamB", 0);
			return l;
		}
	}

	public class DifficultyItem : Row {
		public int tries;

		/// <summary>
		/// Every field is a plain int, so the copy is fully independent of the table row.
		/// </summary>
		public DifficultyItem Duplicate() {
			return (DifficultyItem)MemberwiseClone();
		}
	}

	public class PowerupItem : Row {
		public string nameInternal;
		public int cost;
		public int buyAmount;
		public int unlockLevel;
		public int tutorialId;
		public int param;
	}

	public class IapItem : Row {
		public int type;
		public string googleName;
		public float costUsd;
		public int amount;
		/// <summary>
		/// amountSale and freeSale fall back to amount and free when missing from the file.
		/// </summary>
		public int amountSale;
		public int free;
		public int freeSale;
		public int salePercent;
	}

	public class Section : Row {
		public int unlockStars;
	}

	public class ExportTranslationItem {
		public string original;
		public string translated;
	}

	public class ExportTranslation : Row {
		public string codeAndroid;
		public List<ExportTranslationItem> translations;
	}

	/// <summary>
	/// These static tables are shared by all callers. The getters hand out the same instances, so a
	/// change made by one caller is seen by all others.
	/// </summary>
	private static Dictionary<int, Level> levels;
	private static List<Level> levelsList;
	private static Dictionary<int, MainTileObject> mainTileObjects;
	private static Dictionary<int, MainTileObject> backgroundTileObjects;
	private static Dictionary<int, MainTileObject> foregroundTileObjects;
	private static Dictionary<int, PowerupItem> powerups;
	private static Dictionary<int, Section> sections;
	private static Dictionary<int, IapItem> iapItems;
	private static Dictionary<int, DifficultyItem> difficulties;
	private static Dictionary<int, ExportTranslation> translations;
	private static List<ExportTranslation> translationsList;

	/// <summary>
	/// Like every getter below, it runs load before it returns its table.
	/// </summary>
	public static Dictionary<int, Level> getLEVELS() { load(); return levels; }
	/// <summary>
	/// The levels in map order.
	/// </summary>
	public static List<Level> getLEVELSList() { load(); return levelsList; }
	public static Dictionary<int, MainTileObject> getMAIN_TILE_OBJECTS() { load(); return mainTileObjects; }
	public static Dictionary<int, MainTileObject> getBACKGROUND_TILE_OBJECTS() { load(); return backgroundTileObjects; }
	public static Dictionary<int, MainTileObject> getFOREGROUND_TILE_OBJECTS() { load(); return foregroundTileObjects; }
	public static Dictionary<int, PowerupItem> getPOWERUPS() { load(); return powerups; }
	public static Dictionary<int, Section> getSECTIONS() { load(); return sections; }
	public static Dictionary<int, IapItem> getIAP_ITEMS() { load(); return iapItems; }
	public static Dictionary<int, DifficultyItem> getDIFFICULTIES() { load(); return difficulties; }
	public static Dictionary<int, ExportTranslation> getTRANSLATIONS() { load(); return translations; }
	public static List<ExportTranslation> getTRANSLATIONSList() { load(); return translationsList; }

	private static void load() {
		// levels is assigned last in load, so it is non-null only after the whole asset has been
		// read. An exception partway through leaves it null, and the next getter parses the asset
		// again from the start.
		if (levels != null) {
			return;
		}
		// If the asset is missing, the as cast gives null and reading asset.text throws
		// NullReferenceException.
		TextAsset asset = Resources.Load("Constants") as TextAsset;
		Dictionary<string, object> data = (Dictionary<string, object>)Json.Deserialize(asset.text);

		mainTileObjects = readTileObjects(data, "mainTileObjects");
		backgroundTileObjects = readTileObjects(data, "backgroundTileObjects");
		foregroundTileObjects = readTileObjects(data, "foregroundTileObjects");

		powerups = table<PowerupItem>(data, "powerups", (d, p) => {
			p.nameInternal = Json.Deserializer.SafeString(d, "nameInternal", string.Empty);
			p.cost = Json.Deserializer.SafeInt(d, "cost", 0);
			p.buyAmount = Json.Deserializer.SafeInt(d, "buyAmount", 0);
			// tutorialId falls back to the unlockLevel read just above, so this read must come
			// first. A row with neither key gets 101 for both.
			p.unlockLevel = Json.Deserializer.SafeInt(d, "unlockLevel", FIRST_LEVEL);
			p.tutorialId = Json.Deserializer.SafeInt(d, "tutorialId", p.unlockLevel);
			p.param = Json.Deserializer.SafeInt(d, "param", 0);
		});

		sections = table<Section>(data, "sections", (d, s) => s.unlockStars = Json.Deserializer.SafeInt(d, "unlockStars", 0));

		iapItems = table<IapItem>(data, "iapItems", (d, i) => {
			i.type = Json.Deserializer.SafeInt(d, "type", IAP_TYPE_COINS);
			i.googleName = Json.Deserializer.SafeString(d, "googleName", string.Empty);
			// Convert.ToSingle turns a missing value (null) into 0 and reads a string such as
			// "0.99" in the invariant culture.
			i.costUsd = Convert.ToSingle(Json.Deserializer.SafeObject(d, "costUsd"), CultureInfo.InvariantCulture);
			i.amount = Json.Deserializer.SafeInt(d, "amount", 0);
			i.free = Json.Deserializer.SafeInt(d, "free", 0);
			// These must come after amount and free, whose values they take as defaults: amount
			// 500 with no amountSale gives 500.
			i.amountSale = Json.Deserializer.SafeInt(d, "amountSale", i.amount);
			i.freeSale = Json.Deserializer.SafeInt(d, "freeSale", i.free);
			i.salePercent = Json.Deserializer.SafeInt(d, "salePercent", 0);
		});

		difficulties = table<DifficultyItem>(data, "difficulties", (d, di) => di.tries = Json.Deserializer.SafeInt(d, "tries", 0));

		// Created before the table because its fill lambda appends to it. The list keeps every row
		// in file order, while the dictionary keeps only the last row for each id.
		translationsList = new List<ExportTranslation>();
		translations = table<ExportTranslation>(data, "translations", (d, t) => {
			t.codeAndroid = Json.Deserializer.SafeString(d, "codeAndroid", string.Empty);
			t.translations = new List<ExportTranslationItem>();
			foreach (Dictionary<string, object> item in rows(d, "translations")) {
				ExportTranslationItem ti = new ExportTranslationItem();
				ti.original = Json.Deserializer.SafeString(item, "original", string.Empty);
				// A missing translation falls back to the original text.
				ti.translated = Json.Deserializer.SafeString(item, "translated", ti.original);
				t.translations.Add(ti);
			}
			translationsList.Add(t);
		});

		levelsList = new List<Level>();
		Dictionary<int, Level> levelsById = new Dictionary<int, Level>();
		// Rows are read in file order, and that order is the map order used for previousLevelId.
		foreach (Dictionary<string, object> d in rows(data, "levels")) {
			Level l = readLevel(d);
			// The previous level is the one before it on the map, 0 for the first.
			l.previousLevelId = levelsList.Count > 0 ? levelsList[levelsList.Count - 1].id : 0;
			levelsList.Add(l);
			// A duplicate level id replaces the earlier level in the dictionary, but both stay in
			// levelsList.
			levelsById[l.id] = l;
		}
		// Assigned only after every other table is filled, since a non-null levels is what tells
		// load the data is ready.
		levels = levelsById;
	}

	private static Level readLevel(Dictionary<string, object> d) {
		Level l = new Level();
		l.id = Json.Deserializer.SafeInt(d, "id", 0);
		// A level without a version counts as version 1.
		l.version = Json.Deserializer.SafeInt(d, "version", 1);
		l.name = Json.Deserializer.SafeString(d, "name", string.Empty);
		// The default comes from the id scheme: level 205 falls in section 2.
		l.sectionId = Json.Deserializer.SafeInt(d, "sectionId", l.id / 100);
		// A level without width or height uses the largest board, 9 by 9.
		l.width = Json.Deserializer.SafeInt(d, "width", MAX_BOARD_WIDTH);
		l.height = Json.Deserializer.SafeInt(d, "height", MAX_BOARD_HEIGHT);
		l.victoryConditionType = Json.Deserializer.SafeInt(d, "victoryConditionType", VICTORY_CONDITION_COLLECT);
		l.victoryConditionParams = new List<VictoryConditionParam>();
		foreach (object o in list(d, "victoryConditionParams")) {
			List<int> p = ints(o);
			// Fewer than three numbers throw ArgumentOutOfRangeException; extra numbers are
			// ignored.
			l.victoryConditionParams.Add(new VictoryConditionParam(p[0], p[1], p[2]));
		}
		l.helpDirection = Json.Deserializer.SafeInt(d, "helpDirection", 0);
		l.movesA = Json.Deserializer.SafeInt(d, "movesA", 0);
		l.movesB = Json.Deserializer.SafeInt(d, "movesB", l.movesA);
		// starsB defaults to the starsA list itself, so a level with only starsA uses the same
		// three thresholds for both variants. Each list needs at least three entries.
		List<int> starsA = Json.Deserializer.SafeIntList(d, "starsA", null);
		List<int> starsB = Json.Deserializer.SafeIntList(d, "starsB", starsA);
		l.star1ScoreA = starsA[0];
		l.star2ScoreA = starsA[1];
		l.star3ScoreA = starsA[2];
		l.star1ScoreB = starsB[0];
		l.star2ScoreB = starsB[1];
		l.star3ScoreB = starsB[2];
		l.difficultyA = Json.Deserializer.SafeInt(d, "difficultyA", DIFFICULTY_VERY_EASY);
		l.difficultyParamA = Json.Deserializer.SafeInt(d, "difficultyParamA", 0);
		// difficultyB is read after difficultyA, which it takes as its default; the param pair
		// works the same way.
		l.difficultyB = Json.Deserializer.SafeInt(d, "difficultyB", l.difficultyA);
		l.difficultyParamB = Json.Deserializer.SafeInt(d, "difficultyParamB", l.difficultyParamA);
		// Unlike generators just below, a missing list here stays null.
		l.matchables = Json.Deserializer.SafeIntList(d, "matchables", null);
		l.matchablesDisableBonuses = Json.Deserializer.SafeIntList(d, "matchablesDisableBonuses", null);
		l.mainTiles = readTiles(d, "mainTiles");
		l.backgroundTiles = readTiles(d, "backgroundTiles");
		l.foregroundTiles = readTiles(d, "foregroundTiles");
		l.generators = Json.Deserializer.SafeIntList(d, "generators", new List<int>());

		l.generateItems = new GenerateItemsInfo();
		// g is null when generateItems is missing or does not hold a JSON object.
		Dictionary<string, object> g = Json.Deserializer.SafeObject(d, "generateItems") as Dictionary<string, object>;
		l.generateItems.type = Json.Deserializer.SafeInt(g, "type", 0);
		l.generateItems.typeParam = Json.Deserializer.SafeInt(g, "typeParam", 0);
		l.generateItems.generateType = Json.Deserializer.SafeInt(g, "generateType", GENERATE_ITEMS_GENERATE_TYPE_GENERATORS);
		l.generateItems.generateTypeParam1 = Json.Deserializer.SafeInt(g, "generateTypeParam1", 0);
		l.generateItems.generateTypeParam2 = Json.Deserializer.SafeInt(g, "generateTypeParam2", 0);
		foreach (Dictionary<string, object> i in rows(g, "items")) {
			GenerateItemsInfoItem item = new GenerateItemsInfoItem();
			item.id = Json.Deserializer.SafeInt(i, "id", 0);
			item.param = Json.Deserializer.SafeInt(i, "param", 0);
			item.param2 = Json.Deserializer.SafeInt(i, "param2", 0);
			// An item without a count is released once.
			item.count = Json.Deserializer.SafeInt(i, "count", 1);
			item.delay = Json.Deserializer.SafeInt(i, "delay", 0);
			l.generateItems.items.Add(item);
		}

		l.scrollInfo = new ScrollInfo();
		// s is null when scrollInfo is missing or does not hold a JSON object.
		Dictionary<string, object> s = Json.Deserializer.SafeObject(d, "scrollInfo") as Dictionary<string, object>;
		l.scrollInfo.initialDirection = Json.Deserializer.SafeInt(s, "initialDirection", 0);
		l.scrollInfo.scrollType = Json.Deserializer.SafeInt(s, "scrollType", 0);
		l.scrollInfo.objectId = Json.Deserializer.SafeInt(s, "objectId", 0);
		l.scrollInfo.objectParam = Json.Deserializer.SafeInt(s, "objectParam", 0);
		return l;
	}

	private static Dictionary<int, MainTileObject> readTileObjects(Dictionary<string, object> data, string key) {
		// All three tile layers share this fill. objectType defaults to single, and a missing
		// otherTiles list gives an empty one.
		return table<MainTileObject>(data, key, (d, t) => {
			t.objectType = Json.Deserializer.SafeInt(d, "objectType", TILE_OBJECT_TYPE_SINGLE);
			t.tileType = Json.Deserializer.SafeInt(d, "tileType", 0);
			t.isStatic = Json.Deserializer.SafeBool(d, "isStatic", false);
			t.score = Json.Deserializer.SafeInt(d, "score", 0);
			t.otherTiles = new List<MainTileObjectTile>();
			// Each entry of otherTiles is one array of direction numbers.
			foreach (object path in list(d, "otherTiles")) {
				MainTileObjectTile tile = new MainTileObjectTile();
				tile.direction = ints(path);
				t.otherTiles.Add(tile);
			}
		});
	}

	/// <summary>
	/// A table's rows by their id, each filled in by fill.
	/// </summary>
	private static Dictionary<int, T> table<T>(Dictionary<string, object> data, string key, Action<Dictionary<string, object>, T> fill) where T : Row, new() {
		Dictionary<int, T> result = new Dictionary<int, T>();
		foreach (Dictionary<string, object> d in rows(data, key)) {
			T row = new T();
			row.id = Json.Deserializer.SafeInt(d, "id", 0);
			fill(d, row);
			result[row.id] = row;
		}
		return result;
	}

	/// <summary>
	/// A cell is written as its id, or as [id, param, param2] with trailing zeros left out.
	/// </summary>
	private static List<TileObject> readTiles(Dictionary<string, object> d, string key) {
		List<TileObject> result = new List<TileObject>();
		foreach (object o in list(d, key)) {
			// A bare number becomes a one-item list. An array is converted number by number, so
			// [16, 3] and 16 are both accepted.
			List<int> t = o is List<object> ? ints(o) : new List<int> { Convert.ToInt32(o, CultureInfo.InvariantCulture) };
			// Padding with two zeros fills the missing parts: 5 becomes [5, 0, 0] and [1, 3]
			// becomes [1, 3, 0, 0], so id 1 and param 3. Entries beyond the third are ignored, and
			// an empty array leaves only two entries, so t[2] throws.
			t.AddRange(new int[] { 0, 0 });
			result.Add(new TileObject(t[0], t[1], t[2], false, new List<TileObjectParam>()));
		}
		return result;
	}

	private static List<object> list(Dictionary<string, object> d, string key) {
		// A missing key, or one that does not hold an array, gives a new empty list, so the loops
		// over it simply do nothing.
		return Json.Deserializer.SafeObject(d, key) as List<object> ?? new List<object>();
	}

	private static List<Dictionary<string, object>> rows(Dictionary<string, object> d, string key) {
		// An element that is not a JSON object makes the cast throw InvalidCastException.
		return list(d, key).ConvertAll(o => (Dictionary<string, object>)o);
	}

	private static List<int> ints(object o) {
		// The argument must be a JSON array. Each element goes through Convert.ToInt32, so a
		// string such as "7" is accepted but "x" throws FormatException.
		return ((List<object>)o).ConvertAll(i => Convert.ToInt32(i, CultureInfo.InvariantCulture));
	}
}
