/*
 * Shows exactly one of three crown images for a count. Counts above three are clamped to three,
 * and counts below one hide the whole panel.
 */
using UnityEngine;

public class CrownsPanel : MonoBehaviour {
	[SerializeField] private GameObject oneCrown;
	[SerializeField] private GameObject twoCrowns;
	[SerializeField] private GameObject threeCrowns;

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void ShowCrowns(int amount) {
		if (amount < 1) {
			Hide();
			return;
		}
		gameObject.SetActive(true);
		// For example, 5 becomes 3 and shows only the three-crown image; 0 or -1 never gets here.
		if (amount > 3) {
			amount = 3;
		}
		switch (amount) {
			case 1:
				oneCrown.gameObject.SetActive(true);
				twoCrowns.gameObject.SetActive(false);
				threeCrowns.gameObject.SetActive(false);
				break;
			case 2:
				oneCrown.gameObject.SetActive(false);
				twoCrowns.gameObject.SetActive(true);
				threeCrowns.gameObject.SetActive(false);
				break;
			case 3:
				oneCrown.gameObject.SetActive(false);
				twoCrowns.gameObject.SetActive(false);
				threeCrowns.gameObject.SetActive(true);
				break;
		}
	}
}
