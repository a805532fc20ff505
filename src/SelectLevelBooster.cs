/*
 * One booster slot of the level select window. Start creates the powerup icon, and OnClick toggles
 * selection or asks to buy when none is owned. UpdateState redraws the tick, background, price or
 * count from isSelected, isEnabled and amount. The IsSelected, IsEnabled and Amount setters each
 * redraw the slot at once.
 */
using UnityEngine;

public class SelectLevelBooster : MonoBehaviour
{
	public int boosterId;
	public GameObject imageCont;
	public GameObject lockedImage;
	public tk2dSlicedRepeatSprite bgSprite;
	public tk2dTextMesh title;
	public tk2dTextMesh coinText;
	public GameObject buttonObj;
	public GameObject amountObj;
	public tk2dTextMesh amountText;
	public tk2dSprite tick;
	public tk2dUIButtonTween tween;
	public ParticleSystem highlightPS;
	
	
	protected bool isSelected = false;
	
	protected GameObject powerupImage;
	
	protected int amount = 0;
	
	protected bool isEnabled = true;
	
	public bool IsSelected { get { return isSelected; } set { isSelected = value; UpdateState (); } }
	public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; UpdateState(); } }
	public int BoosterId { get { return boosterId; } set { boosterId = value; } }
	public int Amount { get { return amount; } set { amount = value; UpdateState (); } }
	
	// Use this for initialization
	void Start ()
	{
		GameObject gui = Instantiate(Resources.Load(GameUtils.GetBigPowerup(boosterId))) as GameObject;
		gui.transform.parent = imageCont.transform;
		gui.transform.localPosition = new Vector3(0, 0, -100);
		gui.transform.localScale = Vector3.one;
		powerupImage = gui;
		
		UpdateState ();
	}
	
	protected void highlightEnabled(bool enable)
	{
	}
	
	public void OnClick ()
	{		
		if (!isEnabled) {
			return;
		}
		
		// Deselecting needs no stock check; selecting goes through the tutorial notice first.
		if (isSelected) {
			isSelected = false;
			UpdateState();
		}
		else {
			GUITutorialCont.Instance.OnButtonClick("SelectLevelBoosterClick", BoosterId);
			
			// With none owned, the click opens the buy window for this booster instead of
			// selecting it.
			if (amount == 0) {
				EventManager.Instance.QueueEvent( new WindowEvent("BuyPowerupWindow", "Show", boosterId, 0, 0, 0) );
			}
			else {
				isSelected = true;
				tween.IdleEffect = false;
				highlightEnabled(false);
				UpdateState();
			}
			
		}
	}
	
	public void UpdateIdleEffect(int levelId)
	{
		// Highlights only an unselected, stocked, enabled booster on a level that is not yet
		// completed and has been tried more than once.
		if (!isSelected && amount > 0 && isEnabled &&
			!GameManager.Instance.IsLevelCompleted(levelId) && 
			GameManager.Instance.GetLevel(levelId).tries > 1) {
			
			Utils.DebugLog("Init idle");
			tween.IdleEffect = true;
			highlightEnabled(true);
		}
		else {
			tween.IdleEffect = false;
			highlightEnabled(false);
		}
	}
	
	public void UpdateState()
	{
		tick.Enabled = isSelected && isEnabled;
		// The tick and active background need both selected and enabled, so a disabled slot never
		// looks selected.
		bgSprite.SetSprite((isSelected && isEnabled) ? "item_cont_active" : "item_cont");
		
		Utils.ObjectActive(powerupImage, isEnabled);
		Utils.ObjectActive(lockedImage, !isEnabled);
		
		tween.enabled = isEnabled;
		
		if (isEnabled) {
			title.Text = GameUtils.GetPowerupName(boosterId);
			
			// With no stock the slot shows the buy button with the powerup's cost; otherwise it
			// shows the owned count.
			if (amount == 0) {
				Utils.ObjectActive(buttonObj, true);
				Utils.ObjectActive(amountObj, false);
				coinText.Text = Sprintf.s("%d", GameUtils.GetPowerup(boosterId).cost);
			}
			else {
				Utils.ObjectActive(buttonObj, false);
				Utils.ObjectActive(amountObj, true);
				amountText.Text = Sprintf.s("%d", amount);
			}
		}
		else {
			// A disabled slot shows the locked image with no title, price or count.
			title.Text = string.Empty;
			Utils.ObjectActive(buttonObj, false);
			Utils.ObjectActive(amountObj, false);
		}
		
	}
}
