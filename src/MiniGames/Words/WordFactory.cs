/*
 * Builds a Word from a level, with one new tile for each character of the lowercased word plus the
 * level's text, picture and type.
 */
using System.Linq;
using UnityEngine;

namespace MiniGames.Words
{
    public class WordFactory : MonoBehaviour
    {
        [SerializeField] private LetterFactory _letterFactory;

        public Word GetWord(WordGameLevel quest)
        {
            var name = quest.Word;
            // Text keeps the level's casing while tiles use lowercase: "Cat" gives Text "Cat" and
            // tiles c, a, t.
            var word = new Word()
            {
                Letters = name.ToLowerInvariant().Select(ch => _letterFactory.GetLetter(ch)).ToList(),
                Text = name, 
                Picture = quest.LevelImage,
                Type = quest.Type
            };
            return word;
        }
    }
}
