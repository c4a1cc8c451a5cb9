using UnityEngine;

/// <summary>
/// Attached to each handle object so a raycast hit can reach the Axis it belongs to.
/// </summary>
public class AxisContainer : MonoBehaviour {

    #region Fields

    /// <summary>
    /// Axis for this axis container
    /// </summary>
    public Axis axis;

    #endregion

    #region Methods
    /// <summary>
    /// Checks if handle can be clicked using it's transform
    /// </summary>
    public bool CanBeTriggered(Transform childTransform)
    {
        // The handle's own transform is passed, since visibility is judged on the handle that was
        // hit.
        return axis.IsVisible(childTransform);
    }

    /// <summary>
    /// Will trigger move after click
    /// </summary>
    public void Clicked()
    {
        axis.DoMove();
    }
    #endregion
}
