/*
 * Recycles instances of one cube prefab through a stack, creating a new child of the parent object
 * only when the stack is empty. CountAll counts every instance created, CountInactive those
 * waiting in the stack.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathSectionPool {

	#region FIELDS

	private readonly Stack<GameObject> stack = new Stack<GameObject>();

	private readonly GameObject cubePrefab;
	private readonly GameObject parentGo;

	#endregion


	#region CONSTRUCTORS

	public PathSectionPool(GameObject cubePrefab, GameObject parentGameObject) {
		this.cubePrefab = cubePrefab;
		parentGo = parentGameObject;
	}

	#endregion

	#region PROPERTIES

	public int CountAll { get; private set; }
	public int CountActive { get { return CountAll - CountInactive; } }
	public int CountInactive { get { return stack.Count; } }

	#endregion

	#region METHODS

	public GameObject Get() {
		GameObject element;

		if (stack.Count == 0) {
			element = Object.Instantiate(cubePrefab);
			element.transform.parent = parentGo.transform;
			element.GetComponent<MeshRenderer>().sharedMaterial = LevelManager.PathMaterial;
			Utils.ResetTransform(element.transform);
			CountAll++;
		} else {
			element = stack.Pop();
		}
		// New and reused elements both come back inactive, so the caller has to activate them.
		element.SetActive(false);

		return element;
	}

	public void Release(GameObject element) {
		// Only the top of the stack is compared, so this catches an element released twice in a
		// row; it is logged and pushed either way.
		if (stack.Count > 0 && ReferenceEquals(stack.Peek(), element)) {
			Debug.LogError("Internal error. Trying to destroy object that is already released to pool.");
		}
		element.SetActive(false);
		Utils.ResetTransform(element.transform);
		stack.Push(element);
	}

	#endregion

}
