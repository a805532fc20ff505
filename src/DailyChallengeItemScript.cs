/*
 * Fills one daily challenge row. It first hides every icon bubble and destroys any fish model
 * spawned by an earlier call. It then ticks the checkbox and shows progress capped at the goal.
 * Finally it picks an icon and a localized title from the challenge type. The collect-fish type
 * spawns a still fish model from resources in place of a bubble, and a type that matches no branch
 * blanks both texts.
 */
using UnityEngine;

public class DailyChallengeItemScript : SafeEventListener
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh progressText;
	public tk2dSprite checkboxCheck;
	
	public GameObject bubbleCont;
	public GameObject[] bubbleAll;
	public GameObject bubbleStar;
	public GameObject bubbleFacebook;
	public GameObject bubbleEnvelope;
	public GameObject bubbleLife;
	public GameObject bubbleTurtle;
	public GameObject bubblePowerup;
	public GameObject bubbleBooster;
	public GameObject bubbleFlashy;
	public GameObject bubbleWheel;
	
	public void Init( int type, int paramType, int paramProgress, int progress )
	{
		// Every bubble is turned off first so that a reused row shows only the icon for its
		// current type.
		foreach( GameObject go in bubbleAll )
		{
			Utils.ObjectActive( go, false );
		}
		
		// Removes the fish model that a prior collect-fish call parented under bubbleCont; without
		// this, rows re-initialized on each show would stack models.
		Utils.DestroyChildren( bubbleCont );
		
		// The row counts as done once progress reaches the goal, e.g. 5 of 5 or 7 of 5; with a
		// goal of 0, any non-negative progress counts.
		checkboxCheck.Enabled = ( progress >= paramProgress );
		
		// Progress is capped at the goal, so 7 of a goal of 5 displays as 5 / 5.
		progressText.Text = Sprintf.s( T._("Progress: %s / %s"), Utils.FormatNumber( Mathf.Min( progress, paramProgress ) ), Utils.FormatNumber( paramProgress ) );
		
		if( type == Constants.DAILY_CHALLENGE_CONNECT_FACEBOOK )
		{
			Utils.ObjectActive( bubbleFacebook, true );
			titleText.Text = T._("Connect to Facebook");
		}
		else if( type == Constants.DAILY_CHALLENGE_INVITE_FRIENDS )
		{
			Utils.ObjectActive( bubbleEnvelope, true );
			titleText.Text = Sprintf.s( T._("Invite %d Friends"), paramProgress );
		}
		else if( type == Constants.DAILY_CHALLENGE_SEND_LIVES_FRIENDS )
		{
			Utils.ObjectActive( bubbleEnvelope, true );
			titleText.Text = Sprintf.s( T._("Send a Life to %d Friends"), paramProgress );
		}
		else if( type == Constants.DAILY_CHALLENGE_COLLECT_FISH_TYPE )
		{
			float scale = 0.85f;
			// The prefab name is Matchable followed by the fish id, e.g. Matchable3 for paramType
			// 3.
			GameObject matchable = Instantiate( Resources.Load( "Matchable"+ paramType ) ) as GameObject;
			matchable.transform.parent = bubbleCont.transform;
			matchable.transform.localPosition = new Vector3( 0, 0, 0 );
			matchable.transform.localScale = new Vector3( scale, scale, scale );
			// Removing MatchableScript leaves a display-only copy; the animator is then sampled
			// once and stopped so the model holds a single pose.
			Destroy( matchable.GetComponent<MatchableScript>() );
			pAnimator animator = matchable.GetComponent<pAnimator>();
			animator.Play( "Default", 0, false );
			animator.Sample();
			animator.Stop();
			
			titleText.Text = Sprintf.s( T._("Collect %d %s"), paramProgress, GameUtils.GetMatchableNameById( paramType ) );
		}
		else if( type == Constants.DAILY_CHALLENGE_EARN_STARS )
		{
			Utils.ObjectActive( bubbleStar, true );
			titleText.Text = Sprintf.s( T._("Earn %d New Stars"), paramProgress );
		}
		else if( type == Constants.DAILY_CHALLENGE_GET_SCORE )
		{
			Utils.ObjectActive( bubbleStar, true );
			// Score goals go through number formatting and %s, unlike the plain %d counts in the
			// other titles.
			titleText.Text = Sprintf.s( T._("Earn %s Score"), Utils.FormatNumber( paramProgress ) );
		}
		else if( type == Constants.DAILY_CHALLENGE_BEAT_LEVELS )
		{
			Utils.ObjectActive( bubbleTurtle, true );
			titleText.Text = Sprintf.s( T._("Beat %d New Levels"), paramProgress );
		}
		else if( type == Constants.DAILY_CHALLENGE_USE_POWERUP )
		{
			Utils.ObjectActive( bubblePowerup, true );
			titleText.Text = T._("Use a Powerup");
		}
		else if( type == Constants.DAILY_CHALLENGE_USE_BOOSTER )
		{
			Utils.ObjectActive( bubbleBooster, true );
			titleText.Text = T._("Use a Booster");
		}
		else if( type == Constants.DAILY_CHALLENGE_LOSE_LIVES )
		{
			Utils.ObjectActive( bubbleLife, true );
			titleText.Text = Sprintf.s( T._("Fail %d Levels"), paramProgress );
		}
		else if( type == Constants.DAILY_CHALLENGE_FLASHY_FISHIES )
		{
			Utils.ObjectActive( bubbleFlashy, true );
			titleText.Text = Sprintf.s( T._("Use %d Flashy Fishies"), paramProgress );
		}
		else
		{
			titleText.Text = string.Empty;
			progressText.Text = string.Empty;
		}
	}
}
