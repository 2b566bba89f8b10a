/*
 * Holds the tutorial level and the numbered levels, and turns on every preview item that is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiniGames.Weather
{
    public class LevelManagerWeather : MonoBehaviour
    {
        public LevelWeather tutorialLevel;
        public List<LevelWeather> levels;

        public ClothesItemWeatherMiniGame[] cItems;
        public ClothesItemWeatherMiniGame[] cPreviewItems;

        public LevelWeather GetLevel(int number)
        {
            // Level numbers start at 1: number 1 returns levels[0]. A number of 0, or one above
            // Count, throws.
            return levels[number - 1];
        }


        public void ShowAllPreviewClothes()
		 {
			foreach ( var cPreviewItem in cPreviewItems )
			{
				if ( cPreviewItem != null ) cPreviewItem.gameObject.SetActive(true);
			}
		 }
    }
}
