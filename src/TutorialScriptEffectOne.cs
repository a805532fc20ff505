/// <summary>
/// Puts a Cross effect on the first turn's second match hex, keeping that tile's existing Param.
/// </summary>
public class TutorialScriptEffectOne : LevelTutorialBase {
    protected override void onInit() {
        Point pt = tutorial.turns[0].matchHexes[1];

        Utils.DebugLog("Initializing");
        board.AddEffectTile(pt.x,pt.y,MainObject.ObjectEffect.Cross,board.GetMainTile(pt.x,pt.y).Param);
    }
}
