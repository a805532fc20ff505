/*
 * On Awake, picks the half or full texture set and applies it. It instantiates the matching
 * changer prefab, runs its Change and destroys the prefab at once.
 */
using UnityEngine;

public class MTMMaterialSelector : MonoBehaviour {

	private static int MAX_SIZE_HALF = 1000;

	public void Awake() {
		// Half size is chosen when the shorter screen side is under 1000 pixels, and always on a
		// cellphone. The swap is skipped in the editors, and exceptions are only logged.
		bool isHalf = Mathf.Min (Screen.width, Screen.height) < MAX_SIZE_HALF;
		if (GUIManager.Instance.IsCellphone) {
			isHalf = true;
		}

		Utils.DebugLog ("isHalf: %s", isHalf ? "true" : "false");

		if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor) {
			try
			{
				GameObject definitionCont = Instantiate(Resources.Load(isHalf ? "MTMChangerHalf" : "MTMChangerFull")) as GameObject;

				if (definitionCont != null)
				{
					MTMMaterialChanger changer = definitionCont.GetComponent<MTMMaterialChanger>();
					
					if (changer != null)
					{
						changer.Change();
					}
					
					DestroyImmediate(definitionCont);
				}
			}
			catch (System.Exception e)
			{
				Utils.DebugLog(e.Message);
				Utils.DebugLog(e.StackTrace);
			}
		}
	}

}
