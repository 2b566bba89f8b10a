/*
 * Shows the quest picture bubble only when a sprite is given and puts that sprite into its image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MiniGames.Words
{
    public class GameScreen : AlphaScreen
    {
        [SerializeField] private GameObject _questPictureBubble;
        [SerializeField] private Image _questPicture;

        public void SetPicture(Sprite questImage)
        {
            // A Unity object converts to bool, so a null sprite hides the bubble.
            _questPictureBubble.SetActive(questImage);
            _questPicture.sprite = questImage;
        }
    }
}
