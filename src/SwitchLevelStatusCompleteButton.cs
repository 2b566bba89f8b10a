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
	/// Shows exactly one of the two objects, chosen by whether a hint was used: the active level's
	/// stored status is complete with help.
	/// </summary>
	public void SetLevelStatusCompleteButton (){
		isHintUsed = CoreData.Instance.GetLevelStatus(CoreData.Instance.activeMiniGame, CoreData.Instance.nActiveLevel) == CoreData.eLevelStatus.COMPLETE_WITH_HELP;
		if (isHintUsed){
				WithHelp.SetActive (true);
				WithoutHelp.SetActive(false);
		} else {
			WithHelp.SetActive (false);
			WithoutHelp.SetActive(true);
		}
	}
}
