/*
 * Picks a playable ad URL by a weighted random draw from playableAds_inter or playableAds_video,
 * using each entry's chance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PMCrossPromoPlayableData
{
	/// <summary>
	/// Weight on a 0–100 scale, added up in list order.
	/// </summary>
	public float chance;
	public string playableURL;

}

public class PMCrossPromoPlayableDataCollection
{
	public static List<PMCrossPromoPlayableData> playableAds_inter = new List<PMCrossPromoPlayableData>();
	public static List<PMCrossPromoPlayableData> playableAds_video = new List<PMCrossPromoPlayableData>();

	public static string getPlayableAdURL_inter()
	{
		float curChance = 0;
		float rnd = UnityEngine.Random.Range (0f, 100f);
		for (int i = 0; i < playableAds_inter.Count; ++i) 
		{
			curChance += playableAds_inter [i].chance;
			// With chances 30 and 70 and a draw of 45, the total goes to 30 and then 100, so the
			// second URL is returned.
			if (curChance >= rnd) {
				return playableAds_inter [i].playableURL;
			}
		}
		// Reached when the list is empty or the chances add up to less than the draw.
		return string.Empty;
	}

	public static string getPlayableAdURL_video()
	{
		float curChance = 0;
		float rnd = UnityEngine.Random.Range (0f, 100f);
		for (int i = 0; i < playableAds_video.Count; ++i) 
		{
			curChance += playableAds_video [i].chance;
			if (curChance >= rnd) {
				return playableAds_video [i].playableURL;
			}
		}
		// Same empty result as the other picker.
		return string.Empty;
	}
}
