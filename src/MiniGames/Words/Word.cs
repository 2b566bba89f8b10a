/*
 * Holds one word's tiles and tracks which tiles are placed, setting IsWordComplete to true when
 * every tile is placed. Unknown or repeated tiles are only logged and ignored. DestroyLetters
 * destroys the tiles' objects and empties Letters, while CorrectLetters and IsWordComplete stay as
 * they are.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace MiniGames.Words
{
    public class Word
    {
        public string Text;
        public Sprite Picture;
        public WordGameLevel.GameType Type;

        public List<Letter> Letters = new List<Letter>();
        public List<Letter> CorrectLetters = new List<Letter>();
        
        public ReactiveProperty<bool> IsWordComplete = new BoolReactiveProperty();

        public void AddCorrectLetter(Letter letter)
        {
            if (!Letters.Contains(letter))
            {
                Debug.LogError("Нет такой буквы в слове");
                return;
            }

            if (!CorrectLetters.Contains(letter))
            {
                CorrectLetters.Add(letter);
                // Only distinct members of Letters are ever added, so equal counts mean every tile
                // is placed. Nothing here resets the flag to false.
                if (CorrectLetters.Count == Letters.Count)
                {
                    IsWordComplete.Value = true;
                }   
            }
            else
            {
                Debug.LogError("Эта буква уже была помечена как установленная. Скорее всего ошибка в интерфейсе");
            }
        }

        public void DestroyLetters()
        {
            foreach (var letter in Letters)
            {
                // Unity's null check skips tiles that are already destroyed.
                if (letter != null)
                {
                    Object.Destroy(letter.gameObject);
                }
            }
            Letters.Clear();
        }
    }
}
