// Stand-in for Amazon in-app purchasing (see StoreService).
public class AmazonIAPMgr : StoreService {
	private static AmazonIAPMgr instance;
	public static AmazonIAPMgr Instance {
		get {
			if (instance == null) {
				instance = new AmazonIAPMgr();
			}
			return instance;
		}
	}

	private AmazonIAPMgr() : base("amazon") {}
}
