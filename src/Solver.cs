/*
 * Searches breadth-first for the fewest axis rotations that bring a block's cells onto its valid
 * positions. Each trial rotation is set on the block's transform so the block can report its
 * cells. SolveLevel runs this for every block and keeps only results for blocks not already
 * solved.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public static class Solver {

	private class SolverNode {
		public readonly Axis axis;
		public readonly IntVec3 currentRotation;
		public readonly SolverNode parentNode;

		public SolverNode(Axis axis, IntVec3 currentRotation, SolverNode parentNode) {
			this.axis = axis;
			this.currentRotation = currentRotation;
			this.parentNode = parentNode;
		}
	}

	[UsedImplicitly]
	public static Stack<Axis> SolveBlock(Block block, IntVec3[] validCellsOverride = null) {
		List<IntVec3> validCells;
		List<IntVec3> cells = new List<IntVec3>();

		if (validCellsOverride != null) {
			validCells = new List<IntVec3>(validCellsOverride);
		} else {
			validCells = new List<IntVec3>();
			block.GetValidCellPositions(ref validCells);
		}
		block.GetCellPositions(ref cells);

		// An already solved block yields null rather than an empty stack, and SolveLevel skips it.
		if (AreCellsValid(cells, validCells)) {
			return null;
		}

		Stack<Axis> solution = new Stack<Axis>();
		Queue<SolverNode> queue = new Queue<SolverNode>();

		List<Axis> rotationAxes = block.GetAxes();
		foreach (Axis axis in rotationAxes) {
			// A translation axis ends the search: as the only axis it is the one-move answer, and
			// alongside other axes the case is not handled.
			if (axis.MovementType == Axis.MovementTypes.Translation) {
				if (rotationAxes.Count > 1) {
					throw new NotImplementedException();
				}
				solution.Push(axis);
				return solution;
			}
			// Seed nodes all hold the current rotation and stand for no move yet, so their axis
			// never enters the solution.
			queue.Enqueue(new SolverNode(axis, block.CurrentRotation, null));
		}
		int count = 0;
		// Trial rotations are applied to the live transform to read cell positions, so the
		// original is restored once a match is found or the search gives up.
		Quaternion rotationBackup = block.transform.localRotation;
		while (queue.Count > 0 && count < 2187) { // 3^7
			count++;
			SolverNode currentNode = queue.Dequeue();
			foreach (Axis axis in rotationAxes) {
				IntVec3 newRotation = axis.GetExpectedRotation(currentNode.currentRotation);
				block.transform.localRotation = Quaternion.Euler(newRotation);
				block.GetCellPositions(ref cells);
				SolverNode newNode = new SolverNode(axis, newRotation, currentNode);
				if (AreCellsValid(cells, validCells)) {
					block.transform.localRotation = rotationBackup;
					// Walking from the matching node back to its seed pushes the last move first:
					// matching after A then B pushes B then A, and popping gives A, B.
					for (SolverNode node = newNode; node.parentNode != null; node = node.parentNode) {
						solution.Push(node.axis);
					}
					return solution;
				}
				queue.Enqueue(newNode);
			}
		}
		block.transform.localRotation = rotationBackup;
		throw new Exception("Solution for block not found in 7 steps (probably doesn't exist).");
	}

	[UsedImplicitly]
	public static List<Stack<Axis>> SolveLevel(IntVec3[][] overrideValidCells = null) {
		List<Stack<Axis>> certainSolutions = new List<Stack<Axis>>();
		List<Block> blocks = LevelManager.Instance.GetBlocks();
		for (int index = 0; index < blocks.Count; index++) {
			Stack<Axis> result = SolveBlock(blocks[index], overrideValidCells != null ? overrideValidCells[index] : null);
			if (result != null) {
				certainSolutions.Add(result);
			}
		}
		return certainSolutions;
	}

	/// <summary>
	/// Cells are compared position by position, so both lists must share one order; an empty cell
	/// list counts as valid.
	/// </summary>
	private static bool AreCellsValid(List<IntVec3> currentCells, List<IntVec3> validCells) {
		bool valid = true;
		for (int i = 0; i < currentCells.Count; i++) {
			if (validCells[i] != currentCells[i]) {
				valid = false;
				break;
			}
		}
		return valid;
	}

}
