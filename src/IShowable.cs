using System;

/// <summary>
/// A UI panel that UiManager slides in and out when the UI state changes.
/// </summary>
public interface IShowable {
    void Show(UiManager.Direction direction, Action callback = null);
    void Hide(UiManager.Direction direction, Action callback = null);
    void Disable();
}
