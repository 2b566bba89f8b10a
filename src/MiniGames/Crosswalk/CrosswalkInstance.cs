/*
 * Keeps the pedestrian lanes of one crosswalk and the characters placed on them, and passes clicks
 * on the crosswalk on to subscribers. A character is parented under a free lane's start or end
 * transform. That parent is later used to find its lane again and its target position. Moving
 * merges every character's move into one stream, and clearing destroys the characters one frame
 * before it completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class CrosswalkInstance : MonoBehaviour
    {
        /// <summary>
        /// Lanes in serialized order; FindFreeLine takes the first one with no child at either end,
        /// so placement fills lanes front to back.
        /// </summary>
        [SerializeField] Line[] _lines;
        

        List<CharacterView> _characterViews = new List<CharacterView>();
        
        [SerializeField] public Side StartPosition;
        [SerializeField] public Side EndPosition;
        

        [HideInInspector] public bool isUsed = false;
        public Semaphore CarSemaphore;
        public Semaphore PedastrialSemaphore;

        public IEnumerable<CharacterView> Characters
        {
            get { return _characterViews; }
        }

        ISubject<CrosswalkInstance> _clicked = new Subject<CrosswalkInstance>();

        void Awake()
        {
        }

        public void AddCharacter(CharacterView character, Side targetside)
        {
            // First throws InvalidOperationException when every lane already holds a character.
            var line = FindFreeLine();
            // Parenting is what marks the lane busy, because Line.IsBusy counts children; false
            // keeps the character's local transform values.
            character.transform.SetParent(targetside == StartPosition ? line.Start : line.End, false);
            character.Line = line;
            _characterViews.Add(character);
        }

        public IObservable<Unit> MoveAllCharacters()
        {
            return Observable.Merge(_characterViews.Select(x => x.Move()));
        }

        public IObservable<Unit> ClearCharacters()
        {
            return Observable.Empty(Unit.Default)
                .DoOnSubscribe(() =>
                {
                    // Runs only on subscription, so a ClearCharacters result that nobody
                    // subscribes to destroys nothing.
                    foreach (var item in _characterViews)
                    {
                        Destroy(item.gameObject);
                    }
                    _characterViews.Clear();
                })
                .DelayFrame(1)
                .DoOnCompleted(() =>
                {
                });
        }

        public Line GetLine(CharacterView characterView)
        {
            var p = characterView.transform.parent;
            if(p == null)
                return null;
            // Matches the lane whose start or end is the character's parent, and throws if that
            // parent belongs to no lane.
            return _lines.First(x => x.Start == p || x.End == p);
        }

        Line FindFreeLine()
        {
            return _lines.First(x => !x.IsBusy);
        }

        public Vector3 Position(CharacterView character, Side side)
        {
            Line line = GetLine(character);
            // Uses the lane's start transform when side equals this crosswalk's StartPosition; any
            // other side gives the end.
            return line.Position(side == StartPosition);
        }

        public void OnCrosswalkClicked()
        {
            _clicked.OnNext(this);
        }

        public IObservable<CrosswalkInstance> Clicked
        {
            get { return _clicked; }
        }
    }
}
