/*
 * On subscription, switches the language to the first supported one whose lowercased English name
 * contains "ru", then keeps the manager across scene loads.
 */
using System;
using System.Linq;
using SmartLocalization;
using UniRx;

public class LanguageInit : InitableBehaviour
{
    public override IObservable<Unit> Init()
    {
        return Observable
            .Empty<Unit>()
            .DoOnSubscribe(() =>
            {
                var info = LanguageManager.Instance.GetSupportedLanguages();
                // First throws if no language name matches.
                LanguageManager.Instance.ChangeLanguage(info.First(x => x.englishName.ToLowerInvariant().Contains("ru")));
                LanguageManager.SetDontDestroyOnLoad();
            });
    }
}
