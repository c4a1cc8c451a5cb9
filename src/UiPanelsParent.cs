/*
 * On start, moves every direct child panel's anchored position to zero.
 */
using UnityEngine;

public class UiPanelsParent : MonoBehaviour
{
    void Start()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
    }
}
