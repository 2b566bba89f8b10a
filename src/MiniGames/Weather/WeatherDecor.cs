/*
 * At Start, swaps this object's Renderer material for the one set up for the current weather.
 * WeatherGame comes from the inspector, or else from the first instance found in the scene. With
 * no matching setup the material stays as it is.
 */
using UnityEngine;

namespace MiniGames.Weather
{
    public class WeatherDecor : MonoBehaviour
    {
        public DecorMaterialSetup[] decorMaterialSetups;

        [System.Serializable]
        public class DecorMaterialSetup
        {
            public WeatherGame.eWeatherType weatherTypes;
            public Material material;
        }

        public WeatherGame WeatherGame;
        
        private void Start()
        {
            if (WeatherGame == null)
            {
                WeatherGame = FindObjectOfType<WeatherGame>();
            }

            if (WeatherGame)
            {
                foreach (var setup in decorMaterialSetups)
                {
                    // Later matches overwrite earlier ones, so the last matching setup wins.
                    if (setup.weatherTypes == WeatherGame.currentWeatherClothesPack.weatherType )
                    {
                        GetComponent<Renderer>().material = setup.material;
                    }
                }
            }
            else
            {
                Debug.LogWarning("WeatherDecor.Start() WeatherGame not assigned!");
            }
        }
    }
}
