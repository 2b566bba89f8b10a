/*
 * Starts an interstitial ad through iAdBannerController in Start. sceneBannerId joins the active
 * scene name and the object name, for example "Menu_Ad".
 */
using UnityEngine;

public class iAdIOSInterstitial : MonoBehaviour {

				void Start () {
								ShowBanner ();
				}
		
				public void ShowBanner() {
								iAdBannerController.instance.StartInterstitialAd ();
				}

				public string sceneBannerId {
			get {
				return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "_" + gameObject.name;
			}
		}
}
