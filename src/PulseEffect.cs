/*
 * Pulses the local scale around the scale captured on enable, following a sine wave with period
 * cycleTime; disabling restores that captured scale.
 */
using UnityEngine;

public class PulseEffect : MonoBehaviour
{
    [SerializeField]
    private float cycleTime = 2.0f;

    [SerializeField]
    private float amplitude = 0.1f;

    private Vector3 baseSize;
    private Vector3 minSize;
    private Vector3 maxSize;

    private float timePassed;

    private void OnEnable()
    {
        timePassed = 0f;
        baseSize = transform.localScale;
        // With amplitude 0.1, the scale ranges from 0.95 to 1.05 times the captured size.
        minSize = baseSize * (1.0f - 0.5f * amplitude);
        maxSize = baseSize * (1.0f + 0.5f * amplitude);
    }

    private void OnDisable()
    {
        transform.localScale = baseSize;
    }

    private void Update()
    {
        timePassed += Time.deltaTime;
        if (timePassed > cycleTime)
        {
            timePassed -= cycleTime;
        }

        var a = timePassed / cycleTime;
        // The sine is mapped to 0..1, so each cycle starts at the base size and reaches the
        // maximum a quarter cycle in.
        transform.localScale = Vector3.Lerp(minSize, maxSize, 0.5f + 0.5f * Mathf.Sin(a * 2.0f * Mathf.PI));
    }
}
