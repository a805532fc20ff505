/*
 * One coin pack in the shop: it looks up its purchase definition by itemId and shows the price,
 * coin amount, free bonus and a badge. On Buy it closes the shop window and starts the purchase.
 * Init reads the item that Start stores, so it expects Start to have run already.
 */
using UnityEngine;

public class BuyCoinsItem : MonoBehaviour 
{
	// Public member data
	public tk2dTextMesh amountText;
	public tk2dTextMesh freeText;
	public tk2dTextMesh costText;
	public GameObject badgeCont;
	public tk2dTextMesh badgeText;

	public int itemId;
	public string referrer;
	
	// Private members
	private Constants.IapItem item;

	// Methods
	void Start()
	{
		this.item = GameUtils.GetIAP(this.itemId);
			
		this.costText.Text = Sprintf.s("$%.2f", this.item.costUsd);
	}

	public void Init(string price)
	{
		this.costText.Text = price;
		this.updateTexts();
	}

	protected int getAmount()
	{
		if (GUIUtils.IsCoinsSaleActive ())
			return this.item.amountSale;
		
		return this.item.amount;
	}

	protected int getFree()
	{
		if (GUIUtils.IsCoinsSaleActive ())
			return this.item.freeSale;

		return this.item.free;
	}
	
	protected void updateTexts()
	{
		this.amountText.Text = Sprintf.s("%d", this.getAmount () );

		// Whether the free line is shown depends on the pack's regular free amount, while the
		// number shown comes from getFree, which uses the sale value during a sale.
		if (item.free <= 0)
			this.freeText.Text = string.Empty;
		else
			this.freeText.Text = Sprintf.s ( T._("+ %d Free!"), this.getFree() );

		if (GUIUtils.IsCoinsSaleActive ())
		{
			// During a sale the badge appears only for packs that have a regular free bonus.
			Utils.ObjectActive (this.badgeCont, this.item.free > 0 );

			this.badgeText.Text = Sprintf.s (T._("%d%%\n^1FREE"), this.item.salePercent);
		}
		else if (item.id == 3)
		{
			this.badgeText.Text = T._("Most\nPopular");
			Utils.ObjectActive (this.badgeCont, true);
		}
		else if (item.id == 6)
		{
			this.badgeText.Text = T._("Best\nValue");
			Utils.ObjectActive (this.badgeCont, true);
		}
		else
		{
			Utils.ObjectActive(this.badgeCont, false);
		}
	}

	public void Buy()
	{
		EventManager.Instance.QueueEvent( new WindowEvent("BuyCoinsWindow", "Hide", 0,0,0,0));
		GUIUtils.PurchaseIAP(this.itemId);
	}
}
