using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

/// <summary>
/// The rules the blocks, the solver and the pathfinder carry, through the running game.
/// </summary>
public class RulesTests
{
    private static IntVec3 V(int x, int y, int z) => new IntVec3(x, y, z);

    private static List<IntVec3> Cells(Block block)
    {
        var cells = new List<IntVec3>();
        block.GetCellPositions(ref cells);
        return cells;
    }

    private static List<IntVec3> ValidCells(Block block)
    {
        var cells = new List<IntVec3>();
        block.GetValidCellPositions(ref cells);
        return cells;
    }

    private static void Move(Axis axis)
    {
        axis.DoMove();
        Host.RunUntil(() => !axis.IsMoving, 2f);
    }

    /// <summary>The pathfinder's verdict on the blocks as they stand, refreshed as GameManager refreshes it.</summary>
    private static bool Verdict()
    {
        Pathfinder.ClearCells();
        LevelManager.UpdatePathfinder();
        return Pathfinder.IsPathValid();
    }

    [Fact]
    public void G2_TurnAndSlideMoveCellsAndBack() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Load(3); // no hand tutorial here: it only knows its own level's handles
        var turn = Block.Initialize(new SerializableBlock
        {
            pivot = V(0, 5, 0), cells = new List<IntVec3> { V(0, 0, 0), V(1, 0, 0), V(1, 1, 0) },
            axes = new List<SerializableAxis> { new SerializableAxis { movementType = Axis.MovementTypes.Rotation, directionVector = IntVec3.up } },
            checkpoints = new List<Checkpoint>(), startRotation = Quaternion.Euler(0, 90, 0)
        });
        var slide = Block.Initialize(new SerializableBlock
        {
            pivot = V(0, 5, 4), cells = new List<IntVec3> { V(0, 0, 0), V(1, 0, 0) },
            axes = new List<SerializableAxis> { new SerializableAxis { movementType = Axis.MovementTypes.Translation, directionVector = IntVec3.forward, translationDistance = 2 } },
            checkpoints = new List<Checkpoint>(), startPositionOffset = V(0, 0, 2)
        });
        var tilted = Block.Initialize(new SerializableBlock
        {
            pivot = V(4, 5, 0), cells = new List<IntVec3> { V(0, 0, 0), V(0, 1, 0) },
            axes = new List<SerializableAxis> { new SerializableAxis { movementType = Axis.MovementTypes.Rotation, directionVector = IntVec3.right } },
            checkpoints = new List<Checkpoint>(), startRotation = Quaternion.Euler(0, 90, 0)
        });

        var start = new[] { V(0, 5, -1), V(0, 5, 0), V(0, 6, -1) };
        Assert.Equal(start, Cells(turn));
        Move(turn.GetAxes()[0]);
        Assert.Equal(new[] { V(-1, 5, 0), V(-1, 6, 0), V(0, 5, 0) }, Cells(turn));
        Move(turn.GetAxes()[0]);
        Move(turn.GetAxes()[0]);
        Assert.Equal(new[] { V(0, 5, 0), V(1, 5, 0), V(1, 6, 0) }, Cells(turn));
        Assert.Equal(ValidCells(turn), Cells(turn));
        Move(turn.GetAxes()[0]);
        Assert.Equal(start, Cells(turn));

        // Saved away from its pivot, the block starts at the far end and its first slide goes back.
        Assert.Equal(new[] { V(0, 5, 6), V(1, 5, 6) }, Cells(slide));
        Move(slide.GetAxes()[0]);
        Assert.Equal(new[] { V(0, 5, 4), V(1, 5, 4) }, Cells(slide));
        Assert.Equal(ValidCells(slide), Cells(slide));
        Move(slide.GetAxes()[0]);
        Assert.Equal(new[] { V(0, 5, 6), V(1, 5, 6) }, Cells(slide));
        // On a block turned away from its axis, the instant move the pathfinder looks ahead with ends where the
        // animated move does, and its undo puts the block back.
        var before = Cells(tilted);
        tilted.GetAxes()[0].DoMoveImmediately();
        var instant = Cells(tilted);
        tilted.GetAxes()[0].DoMoveBackImmediately();
        Assert.Equal(before, Cells(tilted));
        Move(tilted.GetAxes()[0]);
        Assert.Equal(instant, Cells(tilted));
        Assert.NotEqual(before, instant);
        Assert.Equal(4 + 2 + 1, GameManager.Instance.MovesDone);
    });

    [Fact]
    public void G14_SolverFindsFewestMovesAndTheyCompleteTheLevel() => Fresh.Run(() =>
    {
        Play.Game();
        // (level, fewest moves): a straight bar a quarter turn off takes one turn, not three; the
        // tutorial's level 2 has a corner half a turn off and one a quarter off; then a slide; then
        // two bars a quarter turn off each.
        foreach (var (levelId, fewestMoves) in new[] { (0, 1), (1, 3), (3, 1), (5, 2) })
        {
            if (levelId != 0) Play.Load(levelId);
            var blocks = LevelManager.Instance.GetBlocks();
            Assert.Contains(blocks, b => !ValidCells(b).SequenceEqual(Cells(b)));

            List<Stack<Axis>> solution = Solver.SolveLevel();

            Assert.Equal((levelId, fewestMoves), (levelId, solution.Sum(s => s.Count)));
            foreach (var axis in solution.SelectMany(s => s)) Move(axis);
            Assert.All(blocks, b => Assert.Equal(ValidCells(b), Cells(b)));
            Assert.True(Pathfinder.IsPathValid(true));
            Assert.Equal((levelId, fewestMoves), (levelId, GameManager.Instance.MovesDone));
        }
    });

    [Fact]
    public void G3_PathfinderJoinsEveryCheckpointOnlyInTheSolvedLayout() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Load(5); // a fork: the start, then checkpoints 1 and 2 on two branches, each closed by a turned bar
        var blocks = LevelManager.Instance.GetBlocks();
        Assert.Equal(new[] { 0, 1, 2 }, LevelManager.Instance.CurrentLevelCheckpoints.Select(c => c.id));
        Assert.False(Verdict());

        List<Stack<Axis>> solution = Solver.SolveLevel();
        Move(solution[0].Pop());
        Assert.False(Pathfinder.IsPathValid(true)); // one branch joined, the other checkpoint unreachable
        Move(solution[1].Pop());
        Assert.True(Pathfinder.IsPathValid(true));
        Assert.Equal(2, Pathfinder.Instance.Paths.Count);

        // Reused path lists come back empty: a second run draws the same crumbs, not the old ones too.
        int crumbs = Pathfinder.Instance.Paths.Sum(p => p.Count);
        Assert.True(Verdict());
        Assert.Equal(crumbs, Pathfinder.Instance.Paths.Sum(p => p.Count));

        blocks[1].transform.localPosition += Vector3.back * 3; // the first bridge moved away
        Assert.False(Verdict());
    });
}
