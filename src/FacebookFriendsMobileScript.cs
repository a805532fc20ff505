/*
 * A component whose Awake does nothing.
 */
using UnityEngine;

public class FacebookFriendsMobileScript : MonoBehaviour
{
	void Awake()
	{
	}
}
