using UnityEngine;

public class SwitchLevelStatusCompleteButton : MonoBehaviour {
	[SerializeField]
	private GameObject WithoutHelp;
	[SerializeField]
	private GameObject WithHelp;
	private bool isHintUsed;

	// Use this for initialization
	void Start () {
	
	}
	/// <summary>
	/// Shows exactly one of the two objects, chosen by whether a hint was used.
	/// </summary>
	public void SetLevelStatusCompleteButton (){
		if (isHintUsed){
				WithHelp.SetActive (true);
				WithoutHelp.SetActive(false);
		} else {
			WithHelp.SetActive (false);
			WithoutHelp.SetActive(true);
		}
	}
}
