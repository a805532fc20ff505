/// <summary>
/// Adds LineLeft effects on the first and third match hexes of the first turn, each keeping the
/// Param of the tile it covers.
/// </summary>
public class TutorialScriptEffects : LevelTutorialBase {
    protected override void onInit() {
        Point pt1 = tutorial.turns[0].matchHexes[0];
        Point pt2 = tutorial.turns[0].matchHexes[2];

        Utils.DebugLog("Initializing");
        board.AddEffectTile(pt1.x,pt1.y,MainObject.ObjectEffect.LineLeft,board.GetMainTile(pt1.x,pt1.y).Param);
        board.AddEffectTile(pt2.x,pt2.y,MainObject.ObjectEffect.LineLeft,board.GetMainTile(pt2.x,pt2.y).Param);
    }
}
