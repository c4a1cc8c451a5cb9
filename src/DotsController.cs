/*
 * Builds clickable page dots that open level panels. The top row always has five, and the bottom
 * row has one dot per further page, or six paywall dots while paid chapters are locked. Initialize
 * builds once until Reinitialize clears both rows, and UpdateDots then marks the active page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DotsController : MonoBehaviour {
	[SerializeField] private LevelsPanelController levelsPanelController;
	[SerializeField] private Transform topDotsParent;
	[SerializeField] private Transform bottomDotsParent;
	[SerializeField] private GameObject dotPrefab;
	[SerializeField] private Sprite fullDotSprite;
	[SerializeField] private Sprite emptyDotSprite;
	
	private List<Image> dots;
	private List<Image> paidDots;
	private bool initialized;
	
	public void Initialize() {
		if (initialized) {
			return;
		}

		initialized = true;
		
		dots = new List<Image>();
		paidDots = new List<Image>();
		
		// top dots
		for (var i = 0; i < 5; i++) {
			GameObject dot = Instantiate(dotPrefab, topDotsParent);
			dots.Add(dot.GetComponent<Image>());
			// Copies the counter so each listener keeps its own index; a for-loop variable is
			// shared, so the lambdas would all see its final value.
			int ni = i;
			dot.GetComponent<Button>().onClick.AddListener(() => {
				if (GameManager.InputLocked) {
					return;
				}

				levelsPanelController.ShowPanel(ni);
			});
		}

		if (LevelManager.PaidChaptersUnlocked) {
			// Nine levels per page, minus the five top pages; for example, 90 levels give ceil(10)
			// - 5 = 5 bottom dots for pages 5 to 9.
			int dotsAmount = (int)Mathf.Ceil(LevelManager.LevelsCount / 9f) - 5;
			for (var i = 0; i < dotsAmount; i++) {
				GameObject dot = Instantiate(dotPrefab, bottomDotsParent);
				dots.Add(dot.GetComponent<Image>());
				int ni = i;
				dot.GetComponent<Button>().onClick.AddListener(() => {
					if (GameManager.InputLocked) {
						return;
					}

					levelsPanelController.ShowPanel(ni + 5);
				});
			}
		}
		else {
			for (var i = 0; i < 6; i++) {
				GameObject dot = Instantiate(dotPrefab, bottomDotsParent);
				paidDots.Add(dot.GetComponent<Image>());
				dot.GetComponent<Button>().onClick.AddListener(() => {
					if (GameManager.InputLocked) {
						return;
					}

					levelsPanelController.ShowPayWall();
				});
			}
		}
	}

	public void Reinitialize() {
		foreach (Transform child in topDotsParent) {
			// Destroy is deferred to the end of the frame, so the old dots still sit under the
			// parents while Initialize adds new ones.
			Destroy(child.gameObject);
		}
		foreach (Transform child in bottomDotsParent) {
			Destroy(child.gameObject);
		}

		initialized = false;
		Initialize();
	}

	public void UpdateDots(int activeDotId) {
		// Before Initialize has run, the lists do not exist and there is nothing to mark.
		if (dots == null) {
			return;
		}

		for (var i = 0; i < dots.Count; i++) {
			dots[i].sprite = i == activeDotId ? fullDotSprite : emptyDotSprite;
		}

		if (!LevelManager.PaidChaptersUnlocked) {
			for (var i = 0; i < paidDots.Count; i++) {
				// Locked paid dots act as one page: all fill when index 5 is active, and all are
				// empty otherwise.
				paidDots[i].sprite = activeDotId == 5 ? fullDotSprite : emptyDotSprite;
			}
		}
	}
}
