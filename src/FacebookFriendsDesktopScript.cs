/*
 * Hides the friends container as soon as the object wakes.
 */
using UnityEngine;

public class FacebookFriendsDesktopScript : MonoBehaviour
{
	public GameObject windowCont;
	public GameObject facebookFriendsCont;
	
	public float diffX;
	public float diffY;
	
	void Awake()
	{
		Utils.ObjectActive( this.facebookFriendsCont, false );
	}	
}
