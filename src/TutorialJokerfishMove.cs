/// <summary>
/// Finds the mob at the first turn's second effect hex and, if it is a joker fish, queues each
/// later effect hex as its next moves, in order.
/// </summary>
public class TutorialJokerfishMove : LevelTutorialBase {
    protected override void onInit() {
        Point pt = Point.From2(tutorial.turns[0].effectHexes[1]);
        MobBase mob = board.GetMainTile(pt.x,pt.y).Object.Mob;
        if (mob is MobJokerFish) {
            MobJokerFish jokerFish = (MobJokerFish)mob;
            for (int i=2;i<tutorial.turns[0].effectHexes.Count;i++) {
                jokerFish.AddFutureMove(Point.From2(tutorial.turns[0].effectHexes[i]));
            }
        }
    }
}
