/*
 * Holds one level's weather setup: the clothing lists for each sex, the weather type, a quest
 * string and the preview characters. WeatherClip turns the weather type into a fixed clip key
 * string. ShowLevelClothes hides every clothes item under the preview character's ChildController.
 * It then re-enables the items whose transform name matches an entry in the boy or girl list,
 * together with their direct children. The context-menu entry runs the boy preview from the
 * editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniGames.Weather;
using UnityEngine;

public class LevelWeather : MonoBehaviour
{
    public List<ClothesItemWeatherMiniGame> levelWeatherClothes; //все одежки для даного уровня

    /// <summary>
    /// Matched against the preview character's items by transform name in ShowLevelClothes, not by
    /// object reference.
    /// </summary>
    public List<ClothesItemWeatherMiniGame>
        levelGirlClothes;

    /// <summary>
    /// Same name-based matching as the girl list, used when ShowLevelClothes gets isBoy true.
    /// </summary>
    public List<ClothesItemWeatherMiniGame>
        levelBoyClothes;

    public WeatherGame.eWeatherType
        weatherType
    ; // какой тип клипа запускать \\ summer \\ spring \\  Autumn \\ Winter

    public string LevelQuest;

    public List<WeatherCharacter> previewCharacterList;
    /// <summary>
    /// Must be assigned before ShowLevelClothes runs, because that method reads its transform
    /// straight away.
    /// </summary>
    public WeatherCharacter previewCharacter;


    /// <summary>
    /// Each of the nine enum cases has its own key. Any other value throws
    /// ArgumentOutOfRangeException, so a new weather type needs its own case here.
    /// </summary>
    public string WeatherClip
    {
        get
        {
            switch (weatherType)
            {
                case WeatherGame.eWeatherType.SUMMER_SUNSHINING:
                    return "Weather.LetoSolnechno";
                case WeatherGame.eWeatherType.SUMMER_LITTLE_RAIN:
                    return "Weather.LetoNebolshoiDozhd";
                case WeatherGame.eWeatherType.SUMMER_WINDY:
                    return "Weather.LetoVetreno";
                case WeatherGame.eWeatherType.SPRIN_WINDY:
                    return "Weather.VesnaVetreno";
                case WeatherGame.eWeatherType.SPRIN_WARM:
                    return "Weather.VesnaTeplo";
                case WeatherGame.eWeatherType.AUTUMN_RAIN:
                    return "Weather.OsenDozhdXolodno";
                case WeatherGame.eWeatherType.AUTUMN_WARM:
                    return "Weather.OsenTeplo";
                case WeatherGame.eWeatherType.WINTER_COLD:
                    return "Weather.ZimaSnezhnoIXolodno";
                case WeatherGame.eWeatherType.WINTER_SUNSHINING:
                    return "Weather.ZimaSvetitSolnce";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public void ShowLevelClothes(Boolean isBoy)
    {
        // The true argument also searches inactive children, so a ChildController on a disabled
        // object is still found. The first one found is used.
        var character = previewCharacter.transform.GetComponentInChildren<ChildController>(true);
        // Inactive items are included so that clothes hidden by an earlier call can be found and
        // shown again.
        var allCharacterClothes = character.GetComponentsInChildren<ClothesItemWeatherMiniGame>(true);
        foreach (var itemCloth in allCharacterClothes)
        {
            // Hiding everything first means only this level's items are visible once the call
            // ends.
            itemCloth.gameObject.SetActive(false);
        }

        var validPreviews = new List<ClothesItemWeatherMiniGame>();
        if (isBoy)
        {
            // Pairs every character item with every level item and keeps the pairs whose names
            // match. Example: the character has "Cap" and "Scarf" and the boy list holds "Scarf",
            // so only the character's "Scarf" ends up shown.
            validPreviews.AddRange(allCharacterClothes.SelectMany(it => levelBoyClothes,
                (it, levelIt) => new {it, levelIt}).Where(a => a.it.transform.name == a.levelIt.transform.name)
                .Select(a => a.it));
        }
        else
        {
            validPreviews.AddRange(allCharacterClothes.SelectMany(it => levelGirlClothes,
                (it, levelIt) => new {it, levelIt}).Where(a => a.it.transform.name == a.levelIt.transform.name)
                .Select(a => a.it));
        }

        foreach (var validPreview in validPreviews)
        {
            validPreview.gameObject.SetActive(true);
            // Turning on the parent does not change a child's own active flag, so each direct
            // child is activated explicitly.
            foreach (Transform go in validPreview.transform)
            {
                go.gameObject.SetActive(true);
            }
        }
    }

    [ContextMenu("Preview Level Clothes")]
    public void PreviewLevelClothes()
    {
        // Always previews the boy list; the girl list needs ShowLevelClothes(false).
        ShowLevelClothes(true);
    }
}
