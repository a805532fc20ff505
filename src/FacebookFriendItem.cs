/*
 * One row of a friends leaderboard. Init stores the ids, fills in the icon, rank, name and score,
 * then lets updateSendLife decide whether the life button is live. Sending a life queues a server
 * action and marks the friend so the button disables. It also counts the send in the stats and the
 * daily challenge, and sends through Facebook when the friend has a Facebook id.
 */
using UnityEngine;
using System.Collections.Generic;

public class FacebookFriendItem : MonoBehaviour
{
	public PlayerIconScript playerIcon;
	public tk2dSprite lifeSprite;
	public tk2dTextMesh positionText;
	public tk2dTextMesh nameText;
	public tk2dTextMesh scoreText;
	public tk2dUIButtonTween lifeTween;
	
	protected long userId;
	protected string fbUid;
	
	protected bool canSendLife;
	
	public void Init( int position, long id, string fbUid, string name, int score )
	{
		this.userId = id;
		this.fbUid = fbUid;
		
		this.playerIcon.Init( id, fbUid, string.Empty );
		if( this.positionText != null ) this.positionText.Text = Sprintf.s( "%d", position );
		this.nameText.Text = name;
		this.scoreText.Text = Utils.FormatNumber( score );
		
		updateSendLife();
	}
	
	private void updateSendLife()
	{
		// The button is disabled for the player's own row and for friends already marked with a
		// sent life; users missing from the friend list stay enabled.
		this.canSendLife = true;
		
		if( this.userId == GameManager.Instance.UserId )
		{
			this.canSendLife = false;
		}
		
		FriendData data = GameManager.Instance.GetFriendById( this.userId );
		
		if( data != null && data.HasMessageValue( Constants.MESSAGE_TYPE_LIFE_SEND ) )
		{
			this.canSendLife = false;
		}
		
		if( this.lifeSprite != null ) this.lifeSprite.SetSprite( this.canSendLife ? "bottom_bar_lives" : "bottom_bar_lives_disabled" );
		if( this.lifeTween != null ) this.lifeTween.enabled = this.canSendLife;
	}
	
	public void OnSendLife()
	{
		if( !this.canSendLife ) return;
		
		Utils.DebugLog( "OnSendLife" );
		
		if( !InitFacebookScript.IsFacebookEnabled() )
		{
			// With Facebook disabled, a press starts Facebook registration in place of sending.
			EventManager.Instance.QueueEvent( new FacebookEvent( FacebookEvent.REGISTER ) );
			return;
		}
		
		FriendData data = GameManager.Instance.GetFriendById( this.userId );
		
		if( data != null )
		{
			Utils.DebugLog( "ACTION_MESSAGE_SENT" );
			
			ActionData action = new ActionData();
			action.action = Constants.ACTION_MESSAGE_SENT;
			action.intParam1 = Constants.MESSAGE_TYPE_LIFE_SEND;
			action.longParam1 = data.userId;
			ConnectionManager.Instance.QueueAction( action );
			
			// Marking the friend before updateSendLife disables the button at once, which blocks a
			// second send.
			data.SetMessageValue( Constants.MESSAGE_TYPE_LIFE_SEND );
			
			updateSendLife();
			
			GameManager.Instance.Stats.FriendLivesSent++;
			GameManager.Instance.Challenge.FriendLifeSent();
			
			// Ids of one character or fewer skip the Facebook request; the server action above is
			// queued regardless.
			if( data.fbUid != null && data.fbUid.Length > 1 )
			{
				List<string> fbFriendUids = new List<string>();
				fbFriendUids.Add( data.fbUid );
				 
				InitFacebookScript.SendLife( fbFriendUids );
			}
		}
	}
}
