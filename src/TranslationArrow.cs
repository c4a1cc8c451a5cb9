/*
 * Drives the two animated halves of an arrow. It starts both animations, flips both halves 180
 * degrees about their local z axis, or gives the first two children of each half one shared
 * material.
 */
using UnityEngine;

public class TranslationArrow : MonoBehaviour {
  [SerializeField] private Animation animA;
  [SerializeField] private Animation animB;

  public void StartAnimation() {
    animA.Play();
    animB.Play();
  }

  public void SwapArrowDirection() {
    animA.Play();
    // Play then Sample applies the clip's starting pose, and Stop halts it, so the half is reset
    // before it is rotated.
    animA.Sample();
    animA.Stop();
    animA.transform.Rotate(0, 0, 180, Space.Self);

    animB.Play();
    animB.Sample();
    animB.Stop();
    animB.transform.Rotate(0, 0, 180, Space.Self);
  }

  public void SetMaterial(Material material) {
    animA.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = material;
    animA.transform.GetChild(1).GetComponent<Renderer>().sharedMaterial = material;
    animB.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = material;
    animB.transform.GetChild(1).GetComponent<Renderer>().sharedMaterial = material;
  }
}
