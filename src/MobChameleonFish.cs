using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chameleon fish: a fish that matches as the colour it shows (its tile's Param) and takes another
/// of the level's colours at the end of every turn. Its prefab is blank; the coloured fish shown
/// inside it is the matchable that selection visuals go to.
/// </summary>
public class MobChameleonFish : MobBase
{
	protected MainObject inner;

	public override void SetUp()
	{
		showColor();
	}

	public override MainObject GetMatchableObject(MainTile tile)
	{
		return inner;
	}

	public override float TurnEnded()
	{
		int color = board.GetRandomMatchableIdExcluding(new List<int> { obj.BaseTile.Param });
		obj.BaseTile.Param = color;
		showColor();
		return 0f;
	}

	protected void showColor()
	{
		obj.Param = obj.BaseTile.Param;
		if(inner != null) {
			Object.Destroy(inner.SpriteObj);
		}

		GameObject sprite = Object.Instantiate(Resources.Load(MainObject.GetObjectNameById(Constants.MAIN_TILE_OBJECT_MATCHABLE, obj.Param))) as GameObject;
		sprite.transform.parent = obj.BoardObj.transform;
		// Just in front of the blank body.
		sprite.transform.localPosition = new Vector3(0, 0, -1f);

		inner = new MainObject(MainObject.ObjectType.Single, Constants.MAIN_TILE_OBJECT_MATCHABLE, obj.Param, 0, false);
		inner.InitNoBoard(sprite);
	}
}
