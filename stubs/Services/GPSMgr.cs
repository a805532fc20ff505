// Stand-in for Google Play Games (see SignInService).
public class GPSMgr : SignInService {
	private static GPSMgr instance;
	public static GPSMgr Instance {
		get {
			if (instance == null) {
				instance = new GPSMgr();
			}
			return instance;
		}
	}

	private GPSMgr() : base("google play games") {}
}
