/*
 * Builds the friends leaderboard for the level id passed in a Show event's param. When Facebook is
 * valid and enabled, it lists real friends plus the player, scrolled to bring the player into
 * view; an invite panel replaces the list when the player has no friends. Otherwise a random draw
 * picks either a fake leaderboard with a connect prompt or a connect panel with a random pitch.
 * Rows run horizontally when itemWidth is positive and vertically otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class FacebookFriendsScript : SafeEventListener
{
	public tk2dTextMesh facebookConnectText;
	public GameObject facebookEnabledCont;
	public GameObject facebookDisabledCont;
	public GameObject inviteFriendsCont;
	public GameObject scrollableFriendsCont;
	public GameObject facebookConnectCont;
	public GameObject allCont;
	public tk2dTextMesh inviteFriendsText;
	public tk2dTextMesh inviteFriendsButton;
	 
	public tk2dUIScrollableArea scrollableArea;
	public float itemWidth;
	public float diffY;
	public float itemHeight;
	
	protected int levelId;
	
	void Start()
	{
		// A positive itemWidth selects the horizontal layout: the visible length becomes the
		// virtual screen width, the area shifts left by half a width, and the collider is widened
		// to two widths.
		if( this.itemWidth > 0 )
		{
			this.scrollableArea.VisibleAreaLength = GUIManager.Instance.VirtualWidth;
			this.scrollableArea.transform.localPosition = this.scrollableArea.transform.localPosition + new Vector3( -GUIManager.Instance.VirtualWidth * 0.5f, 0, 0 );
			
			BoxCollider boxCol = this.scrollableArea.GetComponent<BoxCollider>();
			boxCol.size = new Vector3( GUIManager.Instance.VirtualWidth * 2, boxCol.size.y, boxCol.size.z );
		}
		
		this.inviteFriendsText.Text = T._("Play with friends!");
		this.inviteFriendsButton.Text = T._("Invite friends");
		
		// The window starts hidden through a queued Hide, and window events are listened for from
		// then on.
		EventManager.Instance.QueueEvent( new WindowEvent( "FacebookFriends", "Hide", false, 0, 0 ) );
		EventManager.Instance.AddListener( this, typeof( WindowEvent ).Name );
	}
	
	protected override void HandleEvent( IEvent e )
	{
		if( e is WindowEvent )
		{
			WindowEvent windowEvent = (WindowEvent)e;
			
			if( windowEvent.name.Equals( this.name ) )
			{
				if( windowEvent.action.Equals( "Show" ) )
				{
					this.levelId = windowEvent.param;
					
					this.initContent();
				}
			}
		}
	}
	
	protected void initContent()
	{
		// Resets the scroll and destroys the old rows, so each Show rebuilds the list from
		// scratch.
		this.scrollableArea.SetScrollPercentWithoutEvent( 0 );
		
		Utils.DestroyChildren( this.scrollableArea.contentContainer );
		
		if( this.facebookConnectCont != null ) Utils.ObjectActive( this.facebookConnectCont, false );
		// Undoes the downward shift the fake list applies on narrow aspect ratios.
		if( this.allCont != null )this.allCont.transform.localPosition = Vector3.zero;
		
		if( GameManager.Instance.IsFacebookValid && InitFacebookScript.IsFacebookEnabled() )
		{
			Utils.DebugLog( "Facebook valid" );
			
			Utils.ObjectOnscreen( this.facebookEnabledCont, true );
			Utils.ObjectOnscreen( this.facebookDisabledCont, false );
			
			float pos = 0;
			float diffPos = 0;
			int i = 1;
			
			List<FriendDataScore> playerList = GameManager.Instance.GetSortedLevelFriendsIncludingPlayer( this.levelId, true );
			
			foreach( FriendDataScore playerItem in playerList )
			{
				GameObject row = Instantiate( Resources.Load( "FacebookFriendItem" ) ) as GameObject;
				row.transform.parent = this.scrollableArea.contentContainer.transform;
				
				// Init item
				if( this.itemWidth > 0 )
				{
					// Horizontal rows step right by itemWidth; vertical rows step down from diffY
					// by itemHeight, e.g. diffY 100 and height 40 place rows at 100, 60 and 20.
					row.transform.localPosition = new Vector3( pos, 0, 0 );
					pos += this.itemWidth;
				}
				else
				{
					row.transform.localPosition = new Vector3( 0, this.diffY - pos, 0 );
					pos += this.itemHeight;
				}
				
				// i is the 1-based rank shown in the row and used by the scroll check below.
				row.GetComponent<FacebookFriendItem>().Init( i, playerItem.userId, playerItem.fbUid, playerItem.firstName, playerItem.score );
				
				// With the player ranked fourth or lower, scroll so the player sits second in
				// view, for example rank 6 scrolls by 4 items.
				if( playerItem.userId == GameManager.Instance.UserId && i > 3 )
				{
					diffPos = ( i - 2 ) * ( this.itemWidth > 0 ? this.itemWidth : this.itemHeight );
				}
				
				i++;
			}
	
			// The scroll value is a fraction of the scrollable range; e.g. 10 items 100 wide with
			// a visible length of 400 give content 1000, so rank 6 gives 400 / 600, about 0.67.
			this.scrollableArea.ContentLength = pos;		
			this.scrollableArea.Value = diffPos / ( scrollableArea.ContentLength - scrollableArea.VisibleAreaLength );
			
			// The invite panel replaces the list whenever the friend list is empty, even though
			// the list still holds the player's own row.
			bool showInvite = GameManager.Instance.Friends.Count <= 0;
			Utils.ObjectOnscreen( this.inviteFriendsCont, showInvite );
			Utils.ObjectOnscreen( this.scrollableFriendsCont, !showInvite );
		}
		else
		{
			// A random draw chooses between the fake leaderboard and the plain connect panel.
			bool showFake = ( Utils.GetRandomInt( 0, 4 ) > 0 );
			
			if( showFake )
			{
				// Aspect ratios under 1.64 load the FacebookFriendItemFake prefab and move allCont
				// down 85 units.
				bool isIPhone4 = GUIManager.Instance.AspectRatio < 1.64f;
				
				float pos = 0;
				float diffPos = 0;
				int i = 1;
				
				List<FriendDataScore> itemList = GameManager.Instance.GetSortedLevelFakeFriendsIncludingPlayer( this.levelId );
				
				foreach( FriendDataScore playerItem in itemList )
				{
					GameObject row = Instantiate( Resources.Load( isIPhone4 ? "FacebookFriendItemFake" : "FacebookFriendItem" ) ) as GameObject;
					row.transform.parent = this.scrollableArea.contentContainer.transform;
					
					// Init item
					if( this.itemWidth > 0 )
					{
						row.transform.localPosition = new Vector3( pos, 0, 0 );
						pos += this.itemWidth;
					}
					else
					{
						row.transform.localPosition = new Vector3( 0, this.diffY - pos, 0 );
						pos += this.itemHeight;
					}
					
					row.GetComponent<FacebookFriendItem>().Init( i, playerItem.userId, playerItem.fbUid, playerItem.firstName, playerItem.score );
					
					i++;
				}
				
				this.scrollableArea.ContentLength = pos;		
				// diffPos stays 0 in this branch, so the fake list opens at its start.
				this.scrollableArea.Value = diffPos / ( scrollableArea.ContentLength - scrollableArea.VisibleAreaLength );
					
				// Both Facebook panels go offscreen, and facebookConnectCont, when present, is
				// shown with the fake list.
				Utils.ObjectOnscreen( this.facebookEnabledCont, false );
				Utils.ObjectOnscreen( this.facebookDisabledCont, false );
				
				if( this.facebookConnectCont != null ) Utils.ObjectActive( this.facebookConnectCont, true );
				if( this.allCont != null && isIPhone4 )this.allCont.transform.localPosition = new Vector3( 0, -85, 0 );
			}
			else
			{
				Utils.ObjectOnscreen( this.facebookEnabledCont, false );
				Utils.ObjectOnscreen( this.facebookDisabledCont, true );
				
				if( this.facebookConnectText != null )
				{
					// One of three pitches is picked at random; the last one names the coin reward
					// for connecting.
					List<string> textList = new List<string>();
					textList.Add( T._("See how your friends are doing!") );
					textList.Add( T._("Compete with your friends!") );
					textList.Add( Sprintf.s( T._("Connect to Facebook and get %d coins!"), Constants.FACEBOOK_CONNECT_COINS ) );
					
					this.facebookConnectText.Text = Utils.GetRandomItem<string>( textList );
				}
			}
		}
	}
	
	public void ConnectFacebook()
	{
		AnalyticsManager.Instance.SendEvent( "ConnectFacebookBottomFriends" );
		EventManager.Instance.QueueEvent( new FacebookEvent( FacebookEvent.REGISTER ) );
	}
	
	public void InviteFriends()
	{
		AnalyticsManager.Instance.SendEvent( "InviteFriendsBottomFriends" );
		EventManager.Instance.QueueEvent( new WindowEvent( "SendMessageWindow", "Show", (int)SendMessageWindow.MessageType.Invite, 0, 0, 0 ) );
	}
}
