/*
 * Quit confirmation panel. Show activates it and slides it in, while Hide only slides it out and
 * leaves it active until Disable is called. Cancel returns to gameplay and Quit exits the
 * application.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class QuitGameController : MonoBehaviour, IShowable
{
    public void Show(UiManager.Direction direction, Action callback = null)
    {
        gameObject.SetActive(true);
        UiManager.SlidePanelIn(GetComponent<RectTransform>(), direction, callback);
    }

    public void Hide(UiManager.Direction direction, Action callback = null)
    {
        UiManager.SlidePanelOut(GetComponent<RectTransform>(), direction, callback);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    [UsedImplicitly]
    public void CancelClicked()
    {
        UiManager.Instance.SwitchState(UiManager.UiState.Gameplay);
    }

    [UsedImplicitly]
    public void QuitClicked()
    {
        Application.Quit();
    }
}
