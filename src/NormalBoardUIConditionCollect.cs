using UnityEngine;

/// <summary>
/// One goal counter: the goal piece's icon and how many are still needed. The board flies removed
/// pieces to its centre and calls PlayEffect when they arrive.
/// </summary>
public class NormalBoardUIConditionCollect : MonoBehaviour {

	public tk2dSprite icon;
	public tk2dTextMesh amountText;

	public int id;
	public int type;

	public void Init(int id, int type, int amount, Constants.Level level) {
		this.id = id;
		this.type = type;
		Utils.ObjectActive(gameObject, true);
		icon.SetSprite(MainObject.GetObjectNameById(id, type));
	}

	public void UpdateValueDirect(int val) {
		pTween.Stop(amountText.gameObject);
		amountText.Text = Utils.FormatNumber(Mathf.Max(0, val));
	}

	public void UpdateValue(int val) {
		AnimateTextNumber.Start(amountText, Mathf.Max(0, val), 0.3f);
	}

	public Vector3 GetCenter() {
		return icon.transform.position;
	}

	public void PlayEffect() {
		pTween.AddTween(icon.gameObject, pTweenParams.BuildF(1.3f, 1f, 0.3f, pEasing.EaseType.easeOutSine, pTweenType.ptuLocalScale));
	}

	public void Hide() {
		Utils.ObjectActive(gameObject, false);
	}
}
