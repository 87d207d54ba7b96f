using UnityEngine;

// A player's Facebook profile picture on a UITexture (booth buyers, cart sellers, mission chiefs).
// This build has no Facebook sign-in, so no player has a picture to fetch: the texture keeps the prefab's default photo.
public class Picture : MonoBehaviour
{
	public void SetInfoFromUrl(string facebookId, UITexture target)
	{
		if (facebookId.Length > 0)
		{
			Debug.Log("Picture: no Facebook in this build, " + target.name + " keeps the default photo of " + facebookId);
		}
	}
}
