// Stand-in for the support-chat service: opening the help chat prints it.
using UnityEngine;

public class HelpshiftMgr {
	private static HelpshiftMgr instance;
	public static HelpshiftMgr Instance {
		get {
			if (instance == null) {
				instance = new HelpshiftMgr();
			}
			return instance;
		}
	}

	public void ShowConversation() {
		Debug.Log("help chat opened");
	}
}
