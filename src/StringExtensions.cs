/*
 * Extension method that looks up a key's text in the current language.
 */
using SmartLocalization;

public static class StringExtensions
{
	public static string Localize(this string key)
	{
		return LanguageManager.Instance.GetTextValue(key);
	}
}
