using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts the level of the "normal" scene: builds the board's containers under this object, adds
/// the GameBoard, hands it the level, its parameters and the HUD, and builds it. It sits on the
/// scene's root object, so "NormalGame" "Destroy" (sent before the next level loads) removes the
/// whole scene.
/// </summary>
public class NormalBoardInit : SafeEventListener {
	/// <summary>
	/// Set before the scene loads: the level to play and the boosters spent on it.
	/// </summary>
	public static int LEVEL = Constants.FIRST_LEVEL;
	public static List<int> POWERUPS = new List<int>();

	public Camera cam;
	public NormalBoardUI ui;

	void Start() {
		EventManager.Instance.AddListener(this, "WindowEvent");

		GameBoard.BoardParams bp = new GameBoard.BoardParams();
		bp.gravity = HexTile.Gravity.Top;
		bp.hexXOffset = 91;
		bp.hexXDiff = 137;
		bp.hexYDiff = 158;
		// In hex rows (per second): tiles fall ten rows a second.
		bp.acceleration = 2;
		bp.maxSpeed = 10;
		// Selected effects merge and fire from the last tile of the chain; collect levels turn
		// the plus bonuses on themselves.
		bp.matchedEffectsTriggerInPlace = false;
		bp.addedEffectsCanBeActivatedImmediately = false;
		bp.addPlusBonuses = false;
		// A new list per board, as tutorials remove its first entries. Longest chain first.
		bp.addEffectsList = new List<GameBoard.AddEffectInfo> {
			new GameBoard.AddEffectInfo(3, 12, new Color(0.4f, 0.8f, 1f), MainObject.ObjectEffect.Lightning),
			new GameBoard.AddEffectInfo(2, 9, new Color(1f, 0.5f, 0.2f), MainObject.ObjectEffect.Bomb),
			new GameBoard.AddEffectInfo(1, 6, new Color(1f, 0.9f, 0.3f), new List<MainObject.ObjectEffect> { MainObject.ObjectEffect.LineTop, MainObject.ObjectEffect.LineLeft })
		};

		// boardInitCont places the board, boardCont scrolls it and shakeCont shakes it; the layers
		// are siblings inside, so they move together. The board lays itself out from the screen's
		// top left corner (GUIPosition's units: y runs from -VirtualHeight/2 up to VirtualHeight/2).
		GameBoard.GameObjectParams gop = new GameBoard.GameObjectParams();
		gop.boardInitCont = cont("BoardInit", cont("TopLeft", gameObject));
		gop.boardInitCont.transform.parent.localPosition = new Vector3(0, GUIManager.Instance.VirtualHeight / 2f, 0);
		gop.boardCont = cont("Board", gop.boardInitCont);
		gop.shakeCont = cont("Shake", gop.boardCont);
		gop.bgCont = cont("Bg", gop.shakeCont);
		gop.bgBatcherBg = cont("BgBatcherBg", gop.bgCont).AddComponent<tk2dStaticSpriteBatcher>();
		gop.bgBatcher = cont("BgBatcher", gop.bgCont).AddComponent<tk2dStaticSpriteBatcher>();
		gop.bgTileCont = cont("BgTiles", gop.shakeCont);
		gop.mainTileCont = cont("MainTiles", gop.shakeCont);
		gop.fgTileCont = cont("FgTiles", gop.shakeCont);
		gop.selectCont = cont("Select", gop.shakeCont);
		gop.effectHighlightCont = cont("EffectHighlights", gop.shakeCont);
		gop.effectTriggerCont = cont("EffectTriggers", gop.shakeCont);
		gop.effectsCont = cont("Effects", gop.shakeCont);
		gop.cloudCont = cont("Clouds", gop.shakeCont);
		gop.tutorialHighlightCont = cont("TutorialHighlights", gop.shakeCont);
		gop.cam = cam;

		// The rocket combo booster starts the board with both rockets it names.
		List<int> powerups = new List<int>();
		foreach (int id in POWERUPS) {
			if (id == Constants.POWERUP_ROCKET_COMBO_BOOSTER) {
				powerups.Add(Constants.POWERUP_TRIPLE_ROCKET_PLACE);
				powerups.Add(Constants.POWERUP_CROSS_PLACE);
			} else {
				powerups.Add(id);
			}
		}

		GameBoard board = gameObject.AddComponent<GameBoard>();
		board.Initialize(GameUtils.GetLevel(LEVEL), bp, gop, powerups, ui, POWERUPS);
		StartCoroutine(board.init());
	}

	GameObject cont(string contName, GameObject parent) {
		GameObject go = new GameObject(contName);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		return go;
	}

	protected override void HandleEvent(IEvent e) {
		WindowEvent we = (WindowEvent) e;
		if (we.name.Equals("NormalGame") && we.action.Equals("Destroy")) {
			Destroy(gameObject);
		}
	}
}
