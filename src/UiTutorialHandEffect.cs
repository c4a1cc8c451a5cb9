/*
 * Component whose Start and Update methods are empty, so it adds no behaviour.
 */
using UnityEngine;

public class UiTutorialHandEffect : MonoBehaviour 
{
	void Start () {
		
	}
    
    void Update () {
		
	}
}
