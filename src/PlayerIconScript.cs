/*
 * Shows a player's avatar on a mesh. Init puts a bundled placeholder texture on the material once
 * and works out a picture URL from its arguments or the friend list. checkUrl then queues a
 * texture download, and its callback swaps the downloaded texture in. queueId ties the pending
 * request to this object, so a later Init or OnDestroy can remove it.
 */
using UnityEngine;

public class PlayerIconScript : MonoBehaviour
{
	
	public MeshRenderer iconRenderer;
	
	private string url;
	
	protected long userId = -1;
	protected long param = 0;
	
	private long queueId = 0;
	
	protected bool isInitialized = false;
	
	public long UserId { get { return userId; } set { userId = value; } }
	public long Param { get { return param; } set { param = value; } }
	
	public void Init(long userId, string fbUid, string url = "")
	{
		this.userId = userId;
		
		// The placeholder is chosen only on the first Init; later calls keep whatever texture is
		// shown and only start a new download.
		if (!isInitialized) {
			if (userId == GameManager.Instance.UserId) {
				iconRenderer.material.mainTexture = Resources.Load("player_icon_self") as Texture;
			}
			else if (userId == Constants.USER_UNKNOWN) {
				iconRenderer.material.mainTexture = Resources.Load("player_icon_unknown") as Texture;
			}
			else if (userId == Constants.USER_RANDOM1) {
				iconRenderer.material.mainTexture = Resources.Load("player_icon_random1") as Texture;
			}
			else if (userId == Constants.USER_RANDOM2) {
				iconRenderer.material.mainTexture = Resources.Load("player_icon_random2") as Texture;
			}
			else if (userId == Constants.USER_RANDOM3) {
				iconRenderer.material.mainTexture = Resources.Load("player_icon_random3") as Texture;
			}
			else {
				iconRenderer.material.mainTexture = Resources.Load("player_icon_default") as Texture;
			}
		
			isInitialized = true;
		}
		
		// A Facebook id of one character or less counts as absent and is looked up in the friend
		// data, except for the none and unknown users.
		if (fbUid == null || fbUid.Length <= 1) {
			if (userId != Constants.USER_NONE && userId != Constants.USER_UNKNOWN) {
				FriendData friendData = GameManager.Instance.GetFriendById(userId);
				if (friendData != null && friendData.fbUid.Length > 1) {
					fbUid = friendData.fbUid;
				}
			}
		}
		
		if (url == null || url.Length <= 0) {
			if (fbUid != null && fbUid.Length > 1) {
				url = Sprintf.s(Config.FACEBOOK_IMAGE_URL, fbUid);
			}
		}
		
		this.url = url;
		
		checkUrl();
	}
	
	private static string FACEBOOK_IMAGE_URL = "https://graph.facebook.com/%s/picture?type=square";
	
	void checkUrl()
	{
		if (url != null && url.Length > 1) {
			// Removes the earlier pending request so only the texture for the latest URL can
			// arrive.
			if (queueId > 0) {
				HttpManager.Instance.RemoveQueueItem(queueId);
			}
			queueId = HttpManager.Instance.QueueRequestTexture(url, textureCallback, 60.0f);
			url = null;
		}
	}
	
	void OnDestroy()
	{
		if (queueId > 0 && HttpManager.Exists()) {
			HttpManager.Instance.RemoveQueueItem(queueId);
		}
	}
	
	void textureCallback(HttpManager.HttpRequestResult result)
	{
		// Cleared first so OnDestroy does not try to remove a request that has already finished; a
		// null texture or any exception leaves the current texture in place.
		queueId = 0;
		
		try {
			if (result.texture != null) {
				iconRenderer.material.mainTexture = result.texture;
			}
		} catch {}
	}
	
}
