// Stand-in for Amazon GameCircle (see SignInService).
public class GameCircleMgr : SignInService {
	private static GameCircleMgr instance;
	public static GameCircleMgr Instance {
		get {
			if (instance == null) {
				instance = new GameCircleMgr();
			}
			return instance;
		}
	}

	private GameCircleMgr() : base("gamecircle") {}
}
