/*
 * Runs first-time tutorials on levels 0, 1, 2, 6 and 8, recording each finished one as a bit in a
 * persisted mask. Initialize subscribes to level load start and finish and to level completion.
 * Each tutorial level load tracks a start event, registers one container per axis to count started
 * moves, and shows the pointing hand or a hint or brick powerup prompt. Move completion moves the
 * hand on, and level completion sets the level's bit and tracks an end event. Once the mask
 * reaches its full value, the component unsubscribes and disables itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {
  [SerializeField]
  private Animation handAnimation;

  [SerializeField] private GameObject hintTutorial;
  [SerializeField] private GameObject brickTutorial;

  private bool initialized;
  private Action onLevelLoadFinishedHandler;
  private Action onLevelStartedHandler;
  private Action onLevelCompletedHandler;
  private Action onMoveCompletedHandler;
  private Action<Axis> onMoveStartedHandler;
  /// <summary>
  /// Counts the moves started on each registered container, with one entry per distinct axis.
  /// </summary>
  private Dictionary<AxisContainer, int> movesDone;

  private AxisContainer[] axisContainers;

  /// <summary>
  /// Holds one bit per tutorial level: 1 + 2 + 4 + 64 + 256 = 327.
  /// </summary>
  private int tutorialCompletedMask;
  private int TutorialsPassed
  {
    // Reads and writes go through DataManager on every access, with no cached copy.
    get
    {
      int bitmask;
      DataManager.TryGetInt(DataManager.DataKey.TutorialsPassed, out bitmask);
      return bitmask;
    }
    set { DataManager.SetInt(DataManager.DataKey.TutorialsPassed, value); }
  }

  public void Initialize() {
    // Guards against subscribing the same handlers twice on repeat calls.
    if (initialized) {
      return;
    }

    initialized = true;
    movesDone = new Dictionary<AxisContainer, int>();
    
    // The delegates are kept in fields so that the same instances can later be removed with -=.
    onLevelStartedHandler = Hide;
    onLevelLoadFinishedHandler = TryShowTutorial;
    onLevelCompletedHandler = TutorialCompleted;
    onMoveCompletedHandler = HandleMoveCompleted;
    onMoveStartedHandler = HandleMoveStarted;

    LevelManager.Instance.OnLevelLoadFinished += onLevelLoadFinishedHandler;
    LevelManager.Instance.OnLevelLoadStart += onLevelStartedHandler;
    GameManager.Instance.OnLevelCompleted += onLevelCompletedHandler;

    tutorialCompletedMask = 1;
    tutorialCompletedMask |= 1 << 1;
    tutorialCompletedMask |= 1 << 2;
    tutorialCompletedMask |= 1 << 6;
    tutorialCompletedMask |= 1 << 8;
  }

  private bool IsBitSet(int b, int pos) {
    return (b & (1 << pos)) != 0;
  }

  private void TryShowTutorial() {
    int passedMask = TutorialsPassed;
    // A numeric comparison, not a bit test. Any value of 327 or more counts as all done, even with
    // a tutorial's bit missing.
    if (passedMask >= tutorialCompletedMask) { // if all tutorials done
      LevelManager.Instance.OnLevelLoadFinished -= onLevelLoadFinishedHandler;
      LevelManager.Instance.OnLevelLoadStart -= onLevelStartedHandler;
      GameManager.Instance.OnLevelCompleted -= onLevelCompletedHandler;
      gameObject.SetActive(false);
      return;
    }

    int currentLevelId = LevelManager.Instance.CurrentLevelId;
    // Only these level ids have tutorials, and they match the bits in tutorialCompletedMask.
    if (currentLevelId != 0 &&
        currentLevelId != 1 &&
        currentLevelId != 2 &&
        currentLevelId != 6 &&
        currentLevelId != 8) {
      return;
    }

    // Skips a level whose bit is already set; for example, level 6 is skipped once the mask
    // contains 64.
    if (IsBitSet(passedMask, currentLevelId)) {
      return;
    }

    switch (currentLevelId) {
      case 0:
        Tracking.TrackEvent(Tracking.EventType.StartLevel1);
        break;
      case 1:
        Tracking.TrackEvent(Tracking.EventType.StartLevel2);
        break;
      case 2:
        Tracking.TrackEvent(Tracking.EventType.StartLevel3);
        break;
      case 6:
        Tracking.TrackEvent(Tracking.EventType.StartLevel7);
        break;
      case 8:
        Tracking.TrackEvent(Tracking.EventType.StartLevel9);
        break;
    }

    axisContainers = FindObjectsOfType<AxisContainer>();
    movesDone.Clear();
    foreach (AxisContainer axisContainer in axisContainers) {
      // Several containers can share one axis. Only the first one found per axis is registered and
      // subscribed, so each move raises a single counter.
      bool axisAlreadyExists = false;
      foreach (var pair in movesDone) {
        if (pair.Key.axis == axisContainer.axis) {
          axisAlreadyExists = true;
        }
      }
      if (axisAlreadyExists) {
        continue;
      }
      movesDone.Add(axisContainer, 0);
      axisContainer.axis.OnMoveStarted += onMoveStartedHandler;
    }

    // This subscription is removed in TutorialCompleted; TryShowTutorial adds it again on every
    // tutorial level load, after removing one left by an unfinished earlier load.
    GameManager.Instance.OnMoveCompleted -= onMoveCompletedHandler;
    GameManager.Instance.OnMoveCompleted += onMoveCompletedHandler;
    
    // show tutorial for current level.
    if (currentLevelId == 6) {
      ShowHintTutorial();
    }
    else if (currentLevelId == 8) {
      ShowBrickTutorial();
    }
    else {
      // Levels 0 to 2 place the hand at once, passing true so that the initial placement tracks no
      // click event.
      HandleMoveCompleted(true);
    }
  }

  private void TutorialCompleted() {
    // Move tracking stops on every completed level, whether or not it had a tutorial.
    GameManager.Instance.OnMoveCompleted -= onMoveCompletedHandler;
    int currentLevelId = LevelManager.Instance.CurrentLevelId;
    
    if (currentLevelId != 0 &&
        currentLevelId != 1 &&
        currentLevelId != 2 &&
        currentLevelId != 6 &&
        currentLevelId != 8) {
      return;
    }

    // Sets this level's bit; for example, finishing level 6 with a stored mask of 7 stores 71.
    TutorialsPassed |= 1 << currentLevelId;
    
    switch (currentLevelId) {
      case 0:
        Tracking.TrackEvent(Tracking.EventType.EndLevel1);
        break;
      case 1:
        Tracking.TrackEvent(Tracking.EventType.EndLevel2);
        break;
      case 2:
        Tracking.TrackEvent(Tracking.EventType.EndLevel3);
        break;
      case 6:
        Tracking.TrackEvent(Tracking.EventType.EndLevel7);
        break;
      case 8:
        Tracking.TrackEvent(Tracking.EventType.EndLevel9);
        break;
    }
  }

  private void HandleMoveCompleted(bool skipTracking) {
    var currentLevelId = LevelManager.Instance.CurrentLevelId;
    var currentMove = GameManager.Instance.MovesDone;
    if (!skipTracking) {
      switch (currentLevelId) {
        case 0:
          Tracking.TrackEvent(Tracking.EventType.Level1TutorialClick1);
          break;
        case 1:
          switch (currentMove) {
            case 1:
              Tracking.TrackEvent(Tracking.EventType.Level2TutorialClick1);
              break;
            case 2:
              Tracking.TrackEvent(Tracking.EventType.Level2TutorialClick2);
              break;
            case 3:
              Tracking.TrackEvent(Tracking.EventType.Level2TutorialClick3);
              break;
          }

          break;
        case 2:
          switch (currentMove) {
            case 1:
              Tracking.TrackEvent(Tracking.EventType.Level3TutorialClick1);
              break;
            case 2:
              Tracking.TrackEvent(Tracking.EventType.Level3TutorialClick2);
              break;
          }

          break;
      }
    }

    // Levels 0 and 2 point at the first axis with an even move count. An axis started once (count
    // 1) is skipped, and the hand moves to the next even one.
    if (currentLevelId == 0 ||
        currentLevelId == 2) {
      foreach (var pair in movesDone) {
        if (pair.Value % 2 == 0) {
          Vector3 pointerOffset = Vector3.zero;
          if (currentLevelId == 2) {
            // On level 2 the offset depends on the axis direction: downward axes shift back in z,
            // and all others shift up in y.
            if (pair.Key.axis.DirectionVector == IntVec3.down) {
              pointerOffset = new Vector3(0, 0, -0.5f);
            }
            else {
              pointerOffset = new Vector3(0, .5f, 0);
            }
          }
          ShowAt(pair.Key.transform.position + pointerOffset);
          break;
        }
      }
    }
    else if (currentLevelId == 1) {
      // Level 1 points at the next step of the solver's first solution, using a container for that
      // axis that can currently be triggered. With no solution or no such container, no hand is
      // shown.
      List<Stack<Axis>> solutions = Solver.SolveLevel();
      if (solutions.Count > 0) {
        Axis axisToClick = solutions[0].Peek();
        AxisContainer axisContainer = axisContainers.FirstOrDefault(x =>
          x.axis == axisToClick && x.CanBeTriggered(x.transform));

        if (axisContainer == null) {
          return;
        }

        ShowAt(axisContainer.transform.position);
      }
    }
  }

  /// <summary>
  /// This parameterless overload matches the Action type of OnMoveCompleted and passes false, so
  /// real moves are tracked.
  /// </summary>
  private void HandleMoveCompleted() {
    HandleMoveCompleted(false);
  }

  private void HandleMoveStarted(Axis axis) {
    // Only levels below 3 hide the hand and count moves; a started move on level 6 or 8 changes
    // nothing here.
    if (LevelManager.Instance.CurrentLevelId < 3) {
      Hide();

      AxisContainer axisContainer = null;
      foreach (var pair in movesDone) {
        if (pair.Key.axis == axis) {
          axisContainer = pair.Key;
          break;
        }
      }
      if (axisContainer == null) {
        // Every subscribed axis was added to movesDone in TryShowTutorial, so a missing entry
        // means an unregistered axis raised the event.
        throw new Exception("Axis that called OnMoveStarted is not registered in tutorial!");
      }
      movesDone[axisContainer]++;
    }
  }

  private void ShowAt(Vector3 handlePosition) {
    // Rewinding restarts the clip from its beginning each time the hand moves to a new target.
    handAnimation.Rewind();
    // A fixed offset places the hand beside the target rather than on top of it.
    handAnimation.transform.position = handlePosition + new Vector3(50, 50, -50);
    handAnimation.gameObject.SetActive(true);
    handAnimation.Play();
  }

  private void Hide() {
    handAnimation.Stop();
    handAnimation.gameObject.SetActive(false);
  }

  private void ShowHintTutorial() {
    // Input stays locked until UseHintTutorial runs, so the prompt can only be left through it.
    GameManager.LockInput();
    UiManager.Instance.persistentPanel.ToggleHintText(false);
    // The label shows one more than the current count, matching the hint that UseHintTutorial adds
    // before using one.
    hintTutorial.GetComponentInChildren<Text>(true).text = $"{GameManager.HintPowerupsAmount + 1}";
    hintTutorial.SetActive(true);
  }

  /// <summary>
  /// The attribute marks the method as used implicitly, for example as a button event target.
  /// </summary>
  [UsedImplicitly]
  public void UseHintTutorial() {
    Tracking.TrackEvent(Tracking.EventType.Level7TutorialClick1);
    GameManager.UnlockInput();
    UiManager.Instance.persistentPanel.ToggleHintText();
    hintTutorial.gameObject.SetActive(false);
    // The hint is added before it is used, so the tutorial use has a hint to spend.
    GameManager.Instance.AddHintPowerups();
    GameManager.Instance.UseHintPowerup();
  }

  private void ShowBrickTutorial() {
    GameManager.LockInput();
    UiManager.Instance.persistentPanel.ToggleBrickText(false);
    // As with the hint prompt, the label shows the brick count plus the one that UseBrickTutorial
    // adds.
    brickTutorial.GetComponentInChildren<Text>(true).text = $"{GameManager.BrickPowerupsAmount + 1}";
    brickTutorial.SetActive(true);
  }

  [UsedImplicitly]
  public void UseBrickTutorial() {
    Tracking.TrackEvent(Tracking.EventType.Level9TutorialClick1);
    GameManager.UnlockInput();
    UiManager.Instance.persistentPanel.ToggleBrickText();
    brickTutorial.gameObject.SetActive(false);
    // The brick is added before it is used, mirroring UseHintTutorial.
    GameManager.Instance.AddBrickPowerups();
    GameManager.Instance.UseBrickPowerup();
  }
}
