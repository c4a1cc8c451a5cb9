/*
 * Animates a loading icon from Time.timeSinceLevelLoad: the dot pulses between 0.5 and 1 scale,
 * and three rings turn at 0.5, 0.4 (reversed) and 0.3 turns per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingIcon : MonoBehaviour
{
    [SerializeField] private Transform dot;
    [SerializeField] private Transform inner;
    [SerializeField] private Transform middle;
    [SerializeField] private Transform outer;

    private void Update()
    {
        dot.transform.localScale = Vector3.one * (0.75f + 0.25f * Mathf.Sin(3 * Time.timeSinceLevelLoad));
        // The modulo applies to the whole product: at t = 3, 0.5 × 3 × 360 = 540, and 540 % 360 =
        // 180 degrees.
        inner.transform.eulerAngles = new Vector3(0, 0, 0.5f * Time.timeSinceLevelLoad * 360f % 360f);
        middle.transform.eulerAngles = new Vector3(0, 0, -0.4f * Time.timeSinceLevelLoad * 360f % 360f);
        outer.transform.eulerAngles = new Vector3(0, 0, 0.3f * Time.timeSinceLevelLoad * 360f % 360f);
    }
}
