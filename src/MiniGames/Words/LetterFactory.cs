/*
 * Makes a new, unparented letter tile from the prefab, set up with the character and its sprite
 * from WordResourceConfig.
 */
using UnityEngine;

namespace MiniGames.Words
{
    public class LetterFactory : MonoBehaviour
    {
        public Letter Prefab;

        public WordResourceConfig WordResourceConfig;

        public Letter GetLetter(char character)
        {
            var letter = Instantiate(Prefab);
            letter.Init(character, WordResourceConfig.GetSpriteFor(character));
            return letter;
        }
    }
}
