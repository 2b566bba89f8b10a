/*
 * Plays a level's spoken quest and its item hint. Kid heroes hear a voice clip, while the cat
 * shows an item sprite in a speech bubble with a sound. Init must run first to build the quest's
 * voice key. A counter tracks whether any reading sequence is running.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Events;

namespace MiniGames.Kitchen
{
	public class KitchenQuestShow : MonoBehaviour
	{

		/// <summary>
		/// A counter is used instead of a bool so that overlapping sequences from RepeatQuest and
		/// ReadFirst nest correctly.
		/// </summary>
		public bool IsQuestReading
		{
			get
			{
				return this._reading != 0;
			}
		}
		
		private int _reading = 0;
		private string _currentQuest;

		[SerializeField]
		private GameObject  _speechBubble;
		[SerializeField]
		private UISprite    _catWish;

		[SerializeField]
		private string      _questKeyPattern = "Kitchen.Mission.{0}";

        public void Init(int levelIndex)
        {
			// With the default pattern, levelIndex 0 gives the key "Kitchen.Mission.1".
			this._currentQuest = string.Format(this._questKeyPattern, levelIndex + 1);
			this.ShowBubble(false);
        }

		public void ShowBubble(bool state)
		{
            this._speechBubble.SetActive(state);
        }
		
		public IObservable<Unit> PlayKidItem(string clipKey)
		{
            return AudioManager.PlayZenriviaVoice(clipKey);
        }

        public IObservable<Unit> PlayCatItem(string sprite)
        {
		    // The work is deferred until subscription. The sequence completes right after showing
		    // the bubble, without waiting for the sound, and the bubble stays up until
		    // ShowBubble(false).
		    return Observable.Create<Unit>(observable =>
		    {
                AudioManager.PlaySound(AudioManager.eSound.KITCHEN_CAT);
                _catWish.spriteName = sprite;
                ShowBubble(true);
                observable.OnCompleted();
                return Disposable.Empty;
            });
        }
		
		internal IObservable<Unit> PlayQuest()
		{
			return AudioManager.PlayZenriviaVoice(this._currentQuest);
		}
		
		public IObservable<Unit> RepeatQuest(string clipKey, bool orderIsImportant, bool isCat)
		{
			var result = Observable.Empty<Unit>();
			
			// The item clip is replayed after the quest only for ordered levels with a kid hero.
			// Every other case replays just the quest line.
			if (orderIsImportant)
			{
                if(isCat)
                {
                    result = result.Concat(new IObservable<Unit>[]
                    {
                        this.PlayQuest()
                    });
                }
                else
                {
                    result = result.Concat(new IObservable<Unit>[]
                    {
                        this.PlayQuest(),
                        this.PlayKidItem(clipKey)
                    });
                }
            }
			else
			{
				result = result.Concat(new IObservable<Unit>[]
				{
					this.PlayQuest()
				});
			}

		    // DoOnSubscribe increments the counter and Finally decrements it on completion, error
		    // or disposal, so IsQuestReading goes false once every sequence ends.
		    return result
		        .DoOnSubscribe(() => this._reading += 1)
		        .Finally(() => this._reading -= 1);
		}

        public IObservable<Unit> ReadFirst(string sprite, string clip, bool isCat)
		{
			var play = PlayQuest();
						
			// Concat starts the hint only after the quest line completes.
			return play
				.Concat(new IObservable<Unit>[]{
                    isCat 
                        ? this.PlayCatItem(sprite) 
                        : this.PlayKidItem(clip)})
				.DoOnSubscribe(() => this._reading += 1)
				.Finally(() => this._reading -= 1);
		}
	}
}
