/*
 * Fills one ranking row. setRankCell writes rank, name and score into named child labels and loads
 * the profile picture from a URL; deleteProfile clears that texture. Each named child must exist.
 */
using UnityEngine;

public class RankCellManager : MonoBehaviour 
{

	public RankCellManager()
	{

	}

	public void setRankCell(int rank, string profileImageURL, string name, int score)
	{
		UILabel rankLabel = gameObject.transform.FindChild ("Rank_RankNumLabel").GetComponent<UILabel> ();
		UILabel nameLabel = gameObject.transform.FindChild ("Rank_Name").GetComponent<UILabel> ();
		UILabel scoreLabel = gameObject.transform.FindChild ("Rank_Score").GetComponent<UILabel> ();
		rankLabel.text = rank.ToString ();
		nameLabel.text = name;
		scoreLabel.text = score.ToString ();

		UITexture tex = gameObject.transform.FindChild ("Rank_ProfilePicture").GetComponent<UITexture>();
		// Runs as this component's coroutine, which Unity stops if this object is deactivated or
		// destroyed.
		StartCoroutine(ImageLoader.loadImage (tex, profileImageURL));
	}

	public void deleteProfile()
	{
		UITexture tex = gameObject.transform.FindChild ("Rank_ProfilePicture").GetComponent<UITexture>();
		tex.mainTexture = null;
	}
}
