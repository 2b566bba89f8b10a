using UnityEngine.UI;
using UnityEngine;

namespace SmartLocalization.Editor
{
	///<summary>
	///Localized asset script for Text.
	///Will find/replace UI text component value with localized value.
	///</summary>
	[RequireComponent (typeof (Text))]
	public class LocalizedText : MonoBehaviour {
		private Text textObject;
		public string localizedKey = "INSERT_KEY_HERE";
		
		void Start()
		{
			textObject = GetComponent<Text>();
			LanguageManager languageManager = LanguageManager.Instance;
			// Applies the current language immediately after subscribing, so the text is set at
			// start and not only after a language change.
			languageManager.OnChangeLanguage += OnChangeLanguage;
			OnChangeLanguage(languageManager);
		}
		
		void OnDestroy()
		{	
			// Checked first so that unsubscribing does not touch Instance when no manager exists.
			if(LanguageManager.HasInstance)
				LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
		}
		
		void OnChangeLanguage(LanguageManager languageManager)
		{
			textObject.text = LanguageManager.Instance.GetTextValue(localizedKey);
		}	
	}
}
