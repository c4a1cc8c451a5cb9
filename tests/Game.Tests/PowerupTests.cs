using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Headless;
using Xunit;
using Object = UnityEngine.Object;

public class PowerupTests
{
    [Fact]
    public void Scratch() => Fresh.Run(() =>
    {
        Play.Game();
        DataManager.SetInt(DataManager.DataKey.TutorialsPassed, 327);
        GameManager.Instance.AddBrickPowerups(2);
        LevelManager.LoadLevel(8);
        Play.Lines("wait 3.5");
        string s = "";
        var lm = LevelManager.Instance;
        var pr = Object.FindObjectOfType<PathRenderer>().GetComponent<MeshRenderer>();
        s += $"lvl {lm.CurrentLevelId} blocks {lm.GetBlocks().Count} rem {lm.GetBlocks().Count(b => b.IsRemovable)} usable {GameManager.IsBlockDestroyUsable} bricks {GameManager.BrickPowerupsAmount} locked {GameManager.InputLocked} valid {Pathfinder.IsPathValid(true)} objs {Object.FindObjectsOfType<Block>().Length}\n";
        foreach (var c in Object.FindObjectsOfType<AxisContainer>()) { var p = GameManager.Instance.MainCamera.WorldToScreenPoint(c.transform.position); s += $"h {p.x:0} {p.y:0} rem {c.GetComponentInParent<Block>()?.IsRemovable} trig {c.CanBeTriggered(c.transform)}\n"; }
        var bar = Object.FindObjectsOfType<AxisContainer>().First(c => !c.GetComponentInParent<Block>().IsRemovable && c.CanBeTriggered(c.transform));
        var q = GameManager.Instance.MainCamera.WorldToScreenPoint(bar.transform.position);
        Play.Lines(FormattableString.Invariant($"tap {q.x:0} {q.y:0}"));
        s += $"moved {GameManager.Instance.MovesDone} valid {Pathfinder.IsPathValid(true)} crowns {lm.GetCrownsForLevel(8)}\n";
        Play.Lines("press BrickButton");
        s += $"brick {GameManager.Instance.MovesDone} valid {Pathfinder.IsPathValid(true)} crowns {lm.GetCrownsForLevel(8)} lvl {lm.CurrentLevelId}\n";
        Play.Lines("wait 5");
        s += $"brick {GameManager.Instance.MovesDone} valid {Pathfinder.IsPathValid(true)} crowns {lm.GetCrownsForLevel(8)} lvl {lm.CurrentLevelId}\n";
        throw new Exception(s + "\n" + Play.Log);
    });
}
