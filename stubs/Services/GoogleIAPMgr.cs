// Stand-in for Google Play billing (see StoreService).
public class GoogleIAPMgr : StoreService {
	private static GoogleIAPMgr instance;
	public static GoogleIAPMgr Instance {
		get {
			if (instance == null) {
				instance = new GoogleIAPMgr();
			}
			return instance;
		}
	}

	private GoogleIAPMgr() : base("google play") {}
}
