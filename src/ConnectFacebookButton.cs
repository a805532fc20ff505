/// <summary>
/// Fills the Facebook connect button's labels and shows the coin reward from
/// FACEBOOK_CONNECT_COINS.
/// </summary>
public class ConnectFacebookButton : SafeEventListener {

	public tk2dTextMesh connectText;
	public tk2dTextMesh earnText;
	public tk2dTextMesh valueText;
	

	// Methods
	void Awake(){
		this.connectText.Text = T._("Connect");
		this.earnText.Text = T._("EARN");
		this.valueText.Text = Sprintf.s("%d", Constants.FACEBOOK_CONNECT_COINS);
	}
}
