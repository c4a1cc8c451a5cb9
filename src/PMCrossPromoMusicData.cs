/*
 * Holds song details and social links for promoted music, kept together in one static list.
 */
using System.Collections.Generic;

public class PMCrossPromoMusicData
{
	public string songUrl;
	public string title;
	public string artist;
	public string album;

	public string facebookUrl;
	public string instagramUrl;
	public string youtubeUrl;
}

public class PMCrossPromoMusicDataCollection
{
	/// <summary>
	/// Static, so every caller shares this one list, which starts empty.
	/// </summary>
	public static List<PMCrossPromoMusicData> musicData = new List<PMCrossPromoMusicData> ();
}
