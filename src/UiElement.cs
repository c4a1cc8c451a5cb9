/*
 * Slides a RectTransform between the anchored position captured in Awake and that position plus
 * hideVector, smoothstepped over a given time, and can deactivate the object once it is hidden.
 * Show and Hide go through SetTransitionTarget, which sets the timing and the queued callback.
 * Update advances the slide, and when it finishes it records the new state and runs the callback.
 * Calls made during a transition follow two interrupt policies, one for the pending callback and
 * one for elapsed progress. If the object is inactive, or is disabled during a transition,
 * SetStateInstantly jumps to the target and runs the callback at once.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UiElement : MonoBehaviour
{
    /// <summary>
    /// Decides what happens to the pending callback when a new Show or Hide interrupts a
    /// transition: drop it, run it now, or run it before the new callback when the new transition
    /// ends.
    /// </summary>
    public enum InterruptCallbackPolicy
    {
        Cancel,
        CallImmediately,
        Postpone
    }

    /// <summary>
    /// SaveProgress starts the new transition from the position already reached; ResetProgress
    /// starts it from its beginning.
    /// </summary>
    public enum InterruptTransitionPolicy
    {
        SaveProgress,
        ResetProgress
    }

    private enum TransitionTarget
    {
        None,
        Visible,
        Hidden
    }

    [SerializeField]
    private bool disableWhenHidden = true;

    [SerializeField]
    private Vector2 hideVector;

    [SerializeField]
    private bool startHidden;

    /// <summary>
    /// target is the state being moved toward and is None while idle. currentState is the last
    /// state fully reached.
    /// </summary>
    private TransitionTarget target;
    private TransitionTarget currentState;

    private RectTransform rectTransform;
    private Vector2 basePosition;
    private Action queuedAction;
    private float duration;

    private float timePassed;
    /// <summary>
    /// Fraction from 0 to 1 of the running transition, updated each Update; SaveProgress reads it
    /// when a transition is interrupted.
    /// </summary>
    private float currentProgress;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        basePosition = rectTransform.anchoredPosition;

        if (startHidden)
        {
            currentState = TransitionTarget.Hidden;

            rectTransform.anchoredPosition = basePosition + hideVector;
            if (disableWhenHidden)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            currentState = TransitionTarget.Visible;
        }
    }

    public bool IsTransitioning { get; private set; }

    public bool IsVisible => currentState == TransitionTarget.Visible;

    public void Show(float time = 1f, Action callback = null, InterruptTransitionPolicy interruptTransitionPolicy = InterruptTransitionPolicy.SaveProgress,
        InterruptCallbackPolicy interruptCallbackPolicy = InterruptCallbackPolicy.CallImmediately)
    {
        // A hidden, deactivated element must be active again for Update to drive the slide.
        if (disableWhenHidden && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        SetTransitionTarget(TransitionTarget.Visible, time, callback, interruptTransitionPolicy, interruptCallbackPolicy);
    }

    public void Hide(float time = 1f, Action callback = null, InterruptTransitionPolicy interruptTransitionPolicy = InterruptTransitionPolicy.SaveProgress,
        InterruptCallbackPolicy interruptCallbackPolicy = InterruptCallbackPolicy.CallImmediately)
    {
        SetTransitionTarget(TransitionTarget.Hidden, time, callback, interruptTransitionPolicy, interruptCallbackPolicy);
    }

    private void SetTransitionTarget(TransitionTarget transitionTarget, float time, Action callback, InterruptTransitionPolicy interruptTransitionPolicy,
        InterruptCallbackPolicy interruptCallbackPolicy)
    {
        if (IsTransitioning)
        {
            switch (interruptCallbackPolicy)
            {
                case InterruptCallbackPolicy.Cancel:
                    // The previous callback is dropped without running.
                    queuedAction = callback;
                    break;

                case InterruptCallbackPolicy.CallImmediately:
                    queuedAction?.Invoke();
                    queuedAction = callback;
                    break;

                case InterruptCallbackPolicy.Postpone:
                    if (queuedAction != null)
                    {
                        // Chains the earlier callback before the new one, so both run in that
                        // order when this transition completes.
                        var shallowCopy = queuedAction.Clone() as Action;
                        queuedAction = () =>
                        {
                            shallowCopy?.Invoke();
                            callback?.Invoke();
                        };
                    }
                    else
                    {
                        queuedAction = callback;
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(interruptCallbackPolicy), interruptCallbackPolicy, null);
            }

            switch (interruptTransitionPolicy)
            {
                case InterruptTransitionPolicy.SaveProgress:
                    // Example: a Hide at 0.3 progress interrupted by a Show with time 1 gives
                    // timePassed 0.7. SmoothStep is symmetric, so the Show resumes from exactly
                    // the same position.
                    timePassed = (target == transitionTarget ? currentProgress : 1f - currentProgress) * time;
                    break;

                case InterruptTransitionPolicy.ResetProgress:
                    timePassed = 0f;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(interruptTransitionPolicy), interruptTransitionPolicy, null);
            }
        }
        else
        {
            // If the element is already in the requested state, timePassed equals time, so the
            // next Update finishes at once and runs the callback without moving.
            timePassed = transitionTarget == currentState ? time : 0f;
            queuedAction = callback;
        }

        duration = time;
        target = transitionTarget;
        IsTransitioning = true;

        // Update does not run on an object inactive in the hierarchy, for example under an
        // inactive parent, so the target state is applied immediately.
        if (!gameObject.activeInHierarchy)
        {
            SetStateInstantly(target);
        }
    }

    public void SetHideOffset(Vector2 offset)
    {
        if (IsTransitioning)
        {
            Debug.LogError("Changing hide offset during transition is not supported!");
            return;
        }

        hideVector = offset;

        // A hidden element moves to the new offset at once; a visible one uses the new offset on
        // its next Hide.
        if (currentState == TransitionTarget.Hidden)
        {
            rectTransform.anchoredPosition = basePosition + hideVector;
        }
    }

    private void Update()
    {
        if (!IsTransitioning)
        {
            return;
        }

        timePassed += Time.deltaTime;

        Vector2 startPos, endPos;
        // The lerp always runs from startPos to endPos, which for Hide are the base and hidden
        // positions.
        switch (target)
        {
            case TransitionTarget.Visible:
                startPos = basePosition + hideVector;
                endPos = basePosition;
                break;
            case TransitionTarget.Hidden:
                startPos = basePosition;
                endPos = basePosition + hideVector;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (timePassed >= duration)
        {
            rectTransform.anchoredPosition = endPos;
            currentState = target;
            target = TransitionTarget.None;
            timePassed = 0f;
            currentProgress = 0f;
            IsTransitioning = false;

            // Cleared before invoking, so a callback that starts a new transition from here keeps
            // its own callback.
            if (queuedAction != null)
            {
                var action = queuedAction;
                queuedAction = null;
                action();
            }

            // Deactivating triggers OnDisable, but IsTransitioning is already false so nothing
            // runs twice; a transition the callback started keeps the element active.
            if (disableWhenHidden && currentState == TransitionTarget.Hidden && !IsTransitioning)
            {
                gameObject.SetActive(false);
            }
            
            return;
        }
        
        currentProgress = Mathf.Clamp01(timePassed / duration);

        // SmoothStep eases in and out, so at progress 0.5 the element is exactly halfway.
        rectTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, Mathf.SmoothStep(0, 1, currentProgress));
    }

    private void SetStateInstantly(TransitionTarget newState)
    {
        var newOffset = newState == TransitionTarget.Visible ? basePosition : basePosition + hideVector;
        rectTransform.anchoredPosition = newOffset;

        currentState = newState;
        target = TransitionTarget.None;
        timePassed = 0f;
        currentProgress = 0;
        IsTransitioning = false;

        if (queuedAction != null)
        {
            var action = queuedAction;
            queuedAction = null;
            action();
        }
        

        if (disableWhenHidden && newState == TransitionTarget.Hidden && !IsTransitioning)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// If the element or an ancestor is disabled during a transition, the element snaps to its
    /// target and the pending callback still runs.
    /// </summary>
    public void OnDisable()
    {
        if (IsTransitioning)
        {
            SetStateInstantly(target);
        }
    }
}
