/*
 * Holds a word's tiles before they are placed, in a tilted, shuffled row. Init makes one child
 * place per letter and records which tile owns it. It then sets each place's sibling index to a
 * random free index, avoiding any index held by a tile with the same character. Tiles fly into
 * their own place with a random tilt between _minAngle and _maxAngle, are taken out to the scene
 * root when dragged, and can fly back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MiniGames.Words
{
    public class UnusedLetterPanel : UIBehaviour
    {
        [SerializeField] private RectTransform _targetTransform;
        [SerializeField] private float _moveToPanelAnimationTime = 1f;

        [SerializeField] private float _minAngle = -10f;
        [SerializeField] private float _maxAngle = 10f;

        private class LetterPlace
        {
            public Letter Letter;
            public Transform Place;
        }

        private List<LetterPlace> _places = new List<LetterPlace>();

        public void Init(Word word)
        {
            _targetTransform.DestroyChildren();
            var fitter = _targetTransform.gameObject.GetOrAddComponent<AspectRatioFitter>();
            fitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            // Width follows height times letter count plus 0.1, so a 5-letter word gets a ratio of
            // 5.1.
            fitter.aspectRatio = word.Letters.Count + 0.1f;
            _places.Clear();
            foreach (var letter in word.Letters)
            {
                var character = letter.Character;
                var gameObject = new GameObject(character.ToString(), typeof(RectTransform));
                var transform = gameObject.GetComponent<RectTransform>();
                // Zero size delta with anchors 0 to 1 stretches each place over the whole panel
                // rect.
                transform.sizeDelta = Vector3.zero;
                transform.anchorMax = Vector3.one;
                transform.anchorMin = Vector3.zero;
                gameObject.transform.SetParent(_targetTransform, false);
                _places.Add(new LetterPlace()
                {
                    Letter = letter,
                    Place = gameObject.transform
                });
            }
            var t = 0;
            var trueOrder = _places.Select(x => t++).ToList();
            foreach (var letterPlace in _places)
            {
                // Collects every index whose tile has the same character, including this place's
                // own. For "aba", the first a may only take 1, and b takes 0 or 2. The second a
                // then finds its only free index excluded and falls back to it.
                var badOrder = new List<int>();
                for (var i = 0; i < _places.Count; i++)
                {
                    var testLetterPlace = _places[i];
                    if (testLetterPlace.Letter.Character == letterPlace.Letter.Character)
                    {
                        badOrder.Add(i);
                    }
                }
                // Takes a random free index that no tile with the same letter holds. If every free
                // index is excluded, as when only repeated letters are left, any free index is taken.
                var allowed = trueOrder.Except(badOrder).ToList();
                var next = UtilityExtensions.Random(allowed.Count > 0 ? allowed : trueOrder);
                trueOrder.Remove(next);
                letterPlace.Place.SetSiblingIndex(next);
            }
        }

        /// <summary>
        /// Flies the tile to the place it was given at Init, tilted at random. First throws if the
        /// tile was not in the word passed to Init.
        /// </summary>
        public IObservable<Letter> AddLetter(Letter letter, float flyTime)
        {
            return letter.AnimateToZero(_places.First(x => x.Letter == letter).Place, flyTime, new Vector3(0,0, UnityEngine.Random.Range(_minAngle, _maxAngle)));
        }

        /// <summary>
        /// Reparents without animation, keeping local values, and tilts the place instead of the
        /// tile.
        /// </summary>
        public void AddLetterInstant(Letter letter)
        {
            var letterPlace = _places.First(x => x.Letter == letter);
            letter.transform.SetParent(letterPlace.Place, false);
            letterPlace.Place.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(_minAngle, _maxAngle)); 
        }

        /// <summary>
        /// Detaches the tile to the scene root, keeping its world position, and emits it
        /// synchronously on subscription.
        /// </summary>
        public IObservable<Letter> RemoveLetter(Letter letter)
        {
            return Observable.Create<Letter>(observable =>
            {
                letter.transform.SetParent(null, true);
                observable.OnNext(letter);
                observable.OnCompleted();
                return Disposable.Empty;
            });
        }

        public IObservable<Unit> ReturnToPanel(Letter letter)
        {
            // The tile can't be dragged during the return flight and becomes draggable again once
            // it lands.
            return AddLetter(letter, _moveToPanelAnimationTime)
                    .DoOnSubscribe(() => { letter.IsDraggable = false; })
                    .DoOnCompleted(() => { letter.IsDraggable = true; })
                    .Select(_ => Unit.Default);
        }
    }
}
