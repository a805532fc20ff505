/*
 * Displays a level's goals. Init sets a caption for the victory condition type, then either shows
 * a progress bar with the icon for boss, rescue-matchable, shark or rescue-bubble levels, or a
 * centred row of collect items, one per condition parameter, and sizes the background to fit.
 * During play UpdateAll forwards board state to the bar or to the collect items found by id and
 * type. GetCollectItemsScript looks up one such item.
 */
using UnityEngine;
using System.Collections.Generic;

public class VictoryConditionsScript : MonoBehaviour {

	//-------------------------------------------------
	// Componentes
	//-------------------------------------------------
	public tk2dTextMesh goalText;
	public GameObject collectItemsCont;
	public GameObject progressCont;
	public NormalBoardUIConditionCollect[] collectItems;
	public GameObject collectItemsContInner;
	public tk2dUIProgressBar progressBar;
	public tk2dTextMesh progressText;
	public float collectItemWidth;
	public tk2dSlicedSprite bgSprite;
	public GameObject bossBubble;
	public GameObject rescueBubble;
	public GameObject sharkBubble;
	public GameObject bubbleBubble;

	//-------------------------------------------------
	// Variables
	//-------------------------------------------------
	private Constants.Level level;

	//-------------------------------------------------
	// Funciones
	//-------------------------------------------------
	void setBgDimensions(float width) {
		// The background sprite is optional; without one no resizing happens.
		if(bgSprite != null) {
			Vector2 dims = bgSprite.dimensions;
			dims.x = width;
			bgSprite.dimensions = dims;
		}
	}

	public void Init(Constants.Level level) {
		this.level = level;

		if(goalText != null) {
			if(level.victoryConditionType == Constants.VICTORY_CONDITION_DEFEAT_BOSS) {
				goalText.Text = T._("Beat the boss!");
			}
			else if (level.victoryConditionType == Constants.VICTORY_CONDITION_MOVE_ITEMS_DOWN) {
				goalText.Text = T._("Bring them to the bottom:");
			}
            else if (level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES || level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE) {
				goalText.Text = T._("Rescue these Fishies:");
			}
			else if(level.victoryConditionType == Constants.VICTORY_CONDITION_COLLECT) {
				goalText.Text = T._("Catch the following:");
			}
			else if(level.victoryConditionType == Constants.VICTORY_CONDITION_FEED_SHARK) {
				goalText.Text = T._("Feed Sharky!");
			}
		}

		// Rescue Matchable
		Utils.DestroyChildren(rescueBubble);

        if (level.victoryConditionType == Constants.VICTORY_CONDITION_DEFEAT_BOSS ||
                level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES ||
                level.victoryConditionType == Constants.VICTORY_CONDITION_FEED_SHARK ||
                level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE) {
			//Progreso bar
			Utils.ObjectActive(progressCont, true);
			Utils.ObjectActive(collectItemsCont, false);

			// All four icons are turned off before the one for this type is turned on.
			Utils.ObjectActive(bossBubble, false);
			Utils.ObjectActive(rescueBubble, false);
			Utils.ObjectActive(sharkBubble, false);
			Utils.ObjectActive(bubbleBubble, false);

			if (level.victoryConditionType == Constants.VICTORY_CONDITION_DEFEAT_BOSS) {
				Utils.ObjectActive(bossBubble, true);
			}
			else if (level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES) {
				//Traer el sprite del matchable a rescatar
				Utils.ObjectActive(rescueBubble, true);
				MainObject matchable = new MainObject(MainObject.ObjectType.Single, Constants.MAIN_TILE_OBJECT_MATCHABLE,
					level.victoryConditionParams[0].type, 0, false);
				matchable.Init(rescueBubble, null);
				matchable.BoardObj.transform.localPosition = new Vector3(0,0,100);
				matchable.Deselect();
				matchable.Freeze();
				// The matchable is put into a deselected, frozen state and drawn at 90% scale
				// inside the bubble.
				matchable.SpriteObj.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
			}
			else if (level.victoryConditionType == Constants.VICTORY_CONDITION_FEED_SHARK) {
				Utils.ObjectActive(sharkBubble, true);
			}
			else if (level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE) {
				Utils.ObjectActive(bubbleBubble, true);
			}

			// The bar starts full (param/param = 1, text "20 / 20" for 20), and the next line
			// replaces the text with just "20".
			UpdateProgress(level.victoryConditionParams[0].param, level.victoryConditionParams[0].param);
			progressText.Text = Sprintf.s("%d", level.victoryConditionParams[0].param);

			setBgDimensions(600);
		}
		else {
			//Lista de items a recolectar
			Utils.ObjectActive(collectItemsCont, true);
			Utils.ObjectActive(progressCont, false);

			List<Constants.VictoryConditionParam> conditionParams = new List<Constants.VictoryConditionParam>(level.victoryConditionParams);

			//Centrar items
			float centerXOffset = (collectItems.Length - conditionParams.Count) * collectItemWidth / 2;
			Vector2 pos = collectItemsContInner.transform.localPosition;
			pos.x = centerXOffset;
			collectItemsContInner.transform.localPosition = pos;

			// Parameters map to slots by index, so collectItems needs at least as many entries as
			// there are parameters.
			Utils.ForeachIndexed(conditionParams, delegate(Constants.VictoryConditionParam item, int index) {
				collectItems[index].Init(item.id, item.type, item.param, level);
				collectItems[index].UpdateValueDirect(item.param);
			});

			if(conditionParams.Count == 0) {
				setBgDimensions(0);
			}
			else {
				// The width covers the used slots plus 24, for example 2 × 100 + 24 = 224.
				setBgDimensions(collectItemWidth * conditionParams.Count + 24);
			}

			//Esconder los que no se usan
			for(int i = conditionParams.Count; i < collectItems.Length; ++i) {
				collectItems[i].Hide();
			}
		}

	}

	public void UpdateAll(GameBoard.VictoryConditions victoryConditions) {
        if (victoryConditions.level.victoryConditionType == Constants.VICTORY_CONDITION_DEFEAT_BOSS ||
            victoryConditions.level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_MATCHABLES ||
            victoryConditions.level.victoryConditionType == Constants.VICTORY_CONDITION_FEED_SHARK || 
            level.victoryConditionType == Constants.VICTORY_CONDITION_RESCUE_BUBBLE) {
			//Progreso
			UpdateProgress(victoryConditions.progressCurrent, victoryConditions.progressMax);
		}
		else {
			//Items
			foreach(GameBoard.VictoryConditionCollectParam param in victoryConditions.collect) {
				// Items receive the remaining amount, max minus current; for example max 10 and
				// current 3 shows 7.
				UpdateCollectItems(param.id, param.type, param.max - param.current);
			}
		}
	}

	public void UpdateCollectItems(int id, int type, int val) {
		foreach(NormalBoardUIConditionCollect item in collectItems) {
			// Every slot with a matching id and type is updated, not only the first one.
			if(item.id == id && item.type == type) {
				item.UpdateValue(val);
			}
		}
	}

	public NormalBoardUIConditionCollect GetCollectItemsScript(int id, int type) {
		foreach(NormalBoardUIConditionCollect item in collectItems) {
			if(item.id == id && item.type == type) {
				return item;
			}
		}
		// Null when no slot matches the id and type.
		return null;
	}

	public void UpdateProgress(float hp, int max) {
		progressBar.Value = hp / max;
		// The bar takes the raw ratio, while the text rounds hp; hp 12.6 of 20 gives 0.63 and "13
		// / 20".
		progressText.Text = Sprintf.s("%d / %d", Mathf.RoundToInt(hp), max);
	}
}
