/*
 * Plays a narrated tutorial for the weather game as one chain of observables, with voice clips in
 * order and some of them running alongside on-screen actions. ScrollClothes scrolls the clothes
 * list for a set time. TutorialItems looks up the game item for each target item by name.
 * MoveItemsToCharacter centers each of those items and flies it to the character, one after
 * another. The chain ends by showing the trip to the street and hiding the tutorial dialog.
 */
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace MiniGames.Weather
{
    public class WeatherTutorial : GeneralTutorial
    {
        [SerializeField]
        private WeatherGame _weatherGame;
        [SerializeField]
        private GameObject _hand;
        [SerializeField]
        private UIScrollView _scrollView;
        [SerializeField]
        private float _scrollSpeed = 0.4f;
        [SerializeField]
        private float _delayBetweenFly = 0.4f;
        [SerializeField]
        private float _flyTime = 1f;

        protected override void OnAwake()
        {
        }

        /// <summary>
        /// Each frame moves the scroll view vertically by scrollSpeed times the frame time, so
        /// total travel is about scrollSpeed × duration: at 0.4 for 2 seconds that is about 0.8
        /// units. It completes when the unit delayed by duration seconds fires.
        /// </summary>
        public IObservable<Unit> ScrollClothes(float scrollSpeed, float duration)
        {
            return gameObject.UpdateAsObservable().Do(_ =>
            {
                var delta = scrollSpeed * Time.deltaTime;
                _scrollView.MoveAbsolute(new Vector3(0f, delta, 0));
            }).TakeUntil(Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(duration)));
        }

        /// <summary>
        /// Cold: every subscription walks TargetItems again. It emits the matching game items
        /// synchronously and in list order, then completes.
        /// </summary>
        IObservable<ClothesDragDropItem> TutorialItems()
        {
            return Observable.Create<ClothesDragDropItem>(observable =>
            {
                var targetItems = _weatherGame.TargetItems;
                foreach (var targetItem in targetItems)
                {
                    observable.OnNext(_weatherGame.ByName(targetItem.sName));
                }
                observable.OnCompleted();
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// The outer Concat waits for one item's center-then-fly pair to finish before starting the
        /// next, so items fly strictly one at a time.
        /// </summary>
        public IObservable<Unit> MoveItemsToCharacter()
        {
            return Observable.Concat(TutorialItems().Select(x => Observable.Concat(
                _weatherGame.CenterOnItem(x),
                _weatherGame.MoveItemToCharacter(x, _flyTime)
            )));
        }

        /// <summary>
        /// Each Concat stage starts only after the previous one completes, and a Merge stage ends
        /// only when both its clip and its action have ended. Clip 2 scrolls for exactly that
        /// clip's length. The hand is shown only while clip 4 plays, and Finally hides it again if
        /// the chain is disposed or fails part way.
        /// </summary>
        protected override IObservable<Unit> Steps()
        {
            return Observable.Concat(
                AudioManager.PlayZenriviaVoice("Weather.Tutorial.1"),
                Observable.Merge(
                    AudioManager.PlayZenriviaVoice("Weather.Tutorial.2"),
                    ScrollClothes(_scrollSpeed, AudioManager.GetClip("Weather.Tutorial.2").length)
                ),
                Observable.Merge(
                    AudioManager.PlayZenriviaVoice("Weather.Tutorial.3"),
                    MoveItemsToCharacter()              
                ),
                AudioManager.PlayZenriviaVoice("Weather.Tutorial.4")
                    .DoOnSubscribe(() => {_hand.SetActive(true);})
                    .DoOnCompleted(() => {_hand.SetActive(false);}),
                Observable.Merge(
                    AudioManager.PlayZenriviaVoice("Weather.Tutorial.5"),
                    _weatherGame.GoToStreet(true)
                ),
                Observable.Empty<Unit>(Unit.Default).Delay(TimeSpan.FromSeconds(1))
                    .DoOnSubscribe(() => {_tutorialDialog.Hide();})
                ).Finally(() => {_hand.SetActive(false);});
        }

        /// <summary>
        /// Puts the scroll view back at its start position and lets the game set up its own
        /// tutorial state.
        /// </summary>
        protected override void PrepareScreen()
        {
            _scrollView.ResetPosition();
            _weatherGame.TutorialPrepareScreen();
        }
    }
}
