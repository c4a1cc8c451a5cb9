/*
 * Relays ad callbacks to subscribers: each public method raises the matching event, five for video
 * ads and five for interstitials, covering load failure, load success, show failure, start and
 * end. Methods take no arguments, and a callback with no subscribers is dropped.
 */
using UnityEngine;

public class YouAppiManager : MonoBehaviour {
    // Video ad callback events
    public event AdAction videoLoadFailedEvent;
    public event AdAction videoLoadSuccessEvent;
    public event AdAction videoShowFailedEvent;
    public event AdAction videoStartedEvent;
    public event AdAction videoEndedEvent;

	/// <summary>
	/// The null check is needed because invoking an event with no handlers would throw
	/// NullReferenceException.
	/// </summary>
	public void VideoLoadFailed() {
        if (videoLoadFailedEvent != null)
            videoLoadFailedEvent();
    }

    public void VideoLoadSuccess() {
        if (videoLoadSuccessEvent != null)
            videoLoadSuccessEvent();
    }

    public void VideoShowFailed() {
        if (videoShowFailedEvent != null)
            videoShowFailedEvent();
    }

    public void VideoStarted() {
        if (videoStartedEvent != null)
            videoStartedEvent();
    }

    public void VideoEnded() {
        if (videoEndedEvent != null)
            videoEndedEvent();
    }

    // Interstitial ad callback events
    public event AdAction interstitialLoadFailedEvent;
    public event AdAction interstitialLoadSuccessEvent;
    public event AdAction interstitialShowFailedEvent;
    public event AdAction interstitialStartedEvent;
    public event AdAction interstitialEndedEvent;

    /// <summary>
    /// Interstitial methods follow the same null-checked pattern as the video ones.
    /// </summary>
    public void InterstitialLoadFailed(){
        if (interstitialLoadFailedEvent != null)
            interstitialLoadFailedEvent();
    }

    public void InterstitialLoadSuccess(){
        if (interstitialLoadSuccessEvent != null)
            interstitialLoadSuccessEvent();
    }

    public void InterstitialShowFailed() {
        if (interstitialShowFailedEvent != null)
            interstitialShowFailedEvent();
    }

    public void InterstitialStarted() {
        if (interstitialStartedEvent != null)
            interstitialStartedEvent();
    }

    public void InterstitialEnded() {
        if (interstitialEndedEvent != null)
            interstitialEndedEvent();
    }
}
