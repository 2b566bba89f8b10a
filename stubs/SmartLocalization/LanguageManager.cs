// Stand-in for SmartLocalization's LanguageManager and SmartCultureInfo: a singleton MonoBehaviour
// on its own GameObject that reads the supported cultures and each language's texts from the
// game's Resources (Localization/Cultures.json, Localization/Language.<code>.json). Voice clips
// are art and not shipped, so every audio key gives a blank one-second clip.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace SmartLocalization
{
    public class SmartCultureInfo
    {
        public string languageCode;
        public string englishName;
    }

    public class LanguageManager : MonoBehaviour
    {
        private const string CulturesPath = "Localization/Cultures";
        private const string LanguagePath = "Localization/Language.";

        private static LanguageManager _instance;

        private List<SmartCultureInfo> _cultures = new List<SmartCultureInfo>();
        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        static LanguageManager()
        {
            Engine.Resetting += () => _instance = null;
        }

        public delegate void ChangeLanguageEventHandler(LanguageManager languageManager);

        public event ChangeLanguageEventHandler OnChangeLanguage;

        /// <summary>Created on first use with the first supported culture loaded, as the library loads its default.</summary>
        public static LanguageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("LanguageManager");
                    _instance = go.AddComponent<LanguageManager>();
                    _instance.LoadCultures();
                    if (_instance._cultures.Count > 0) _instance.Load(_instance._cultures[0]);
                }
                return _instance;
            }
        }

        public static bool HasInstance { get { return _instance != null; } }

        public static void SetDontDestroyOnLoad()
        {
            if (_instance != null) DontDestroyOnLoad(_instance.gameObject);
        }

        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

        public List<SmartCultureInfo> GetSupportedLanguages() { return new List<SmartCultureInfo>(_cultures); }

        public void ChangeLanguage(SmartCultureInfo cultureInfo)
        {
            if (!Load(cultureInfo)) return;
            OnChangeLanguage?.Invoke(this);
        }

        /// <summary>The text under the key in the loaded language; null, with an error logged, for an unknown key.</summary>
        public string GetTextValue(string key)
        {
            if (key != null && _texts.TryGetValue(key, out var text)) return text;
            Debug.LogError("LanguageManager: no text under the key " + key + " in the language " + CurrentlyLoadedCulture?.languageCode);
            return null;
        }

        public AudioClip GetAudioClip(string key) { return AudioClip.Create(key, 44100, 1, 44100, false); }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        private void LoadCultures()
        {
            var asset = Resources.Load<TextAsset>(CulturesPath);
            if (asset == null) Debug.LogError("LanguageManager: no supported cultures at Resources/" + CulturesPath);
            else _cultures = JsonConvert.DeserializeObject<List<SmartCultureInfo>>(asset.text);
        }

        private bool Load(SmartCultureInfo cultureInfo)
        {
            var asset = cultureInfo == null ? null : Resources.Load<TextAsset>(LanguagePath + cultureInfo.languageCode);
            if (asset == null)
            {
                Debug.LogError("LanguageManager: no language data for " + cultureInfo?.languageCode);
                return false;
            }
            _texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
            CurrentlyLoadedCulture = cultureInfo;
            return true;
        }
    }
}
