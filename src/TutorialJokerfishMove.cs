public class TutorialJokerfishMove : LevelTutorialBase {
    protected override void onInit() {
        // effectHexes[1] must hold the mob; entries from index 2 on become its queued moves, in
        // order.
        Point pt1 = Point.From2(tutorial.turns[0].effectHexes[1]);
        MobBase mob = board.GetMainTile(pt1.x,pt1.y).Object.Mob;
        // Any other mob type leaves the scripted moves unset.
        if (mob is MobJokerFish) {
            MobJokerFish jf = (MobJokerFish)mob;
            for (int i=2;i<tutorial.turns[0].effectHexes.Count;i++) {
                jf.AddFutureMove(Point.From2(tutorial.turns[0].effectHexes[i]));
            }
        }
    }
}
