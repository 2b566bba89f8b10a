/*
 * Hides its own GameObject once the watched object becomes active.
 */
using UnityEngine;

public class DisableGoWhenActivateGO : MonoBehaviour {

	public GameObject goBaseOn;

	void Update () {
	
		if(goBaseOn && goBaseOn.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}
}
