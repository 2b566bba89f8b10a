/*
 * Runs a pairs-matching card game. A level layout's renderers supply slot positions, and two
 * copies of each randomly chosen card template are instantiated onto them in shuffled order. Cards
 * match when their GameObject names are equal, which holds for the two copies of one template.
 * SelectCard records each flip in the two selection fields, and CheckSelectedCards then either
 * moves a matched pair into _openedCards or flips both back after a short delay. OnClicked and
 * OnApplyHint act on that result and call ShowWin once every desk card is opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace MiniGames.Memory
{
    public class MemoryGame : MiniGame
    {

        public List<GameObject> cards;
        public List<GameObject> levels;

        /// <summary>
        /// _cardsOnDesk holds the instantiated cards in play and _openedCards the matched ones,
        /// added two at a time; the game is won when both counts are equal.
        /// </summary>
        private List<GameObject> _cardsOnDesk = new List<GameObject>();
        private List<GameObject> _openedCards = new List<GameObject>();

        private GameObject _firstSelectedCard;
        private GameObject _secondSelectedCard;
        /// <summary>
        /// Read by OnClicked. It is off while a SelectCard or OpenTwoCards sequence runs, so clicks
        /// during a check are dropped.
        /// </summary>
        private bool allowSelect;

        public IEnumerable<GameObject> Cards { get { return _cardsOnDesk; } }

        /// <summary>
        /// Deals the first layout with clicks disabled, so only scripted selections such as
        /// OpenTwoCards flip cards.
        /// </summary>
        protected override void OnTutorialPrepareScreen()
        {
            ClearLevel();
            allowSelect = false;
            InitCards(levels[0].GetComponentsInChildren<Renderer>(true));
        }

        protected override void OnStartGame()
        {
            ClearLevel();
            allowSelect = true;
            InitCards(levels[CurrentLevel].GetComponentsInChildren<Renderer>(true));
        }

        protected override CoreData.eMiniGame ActiveMiniGame { get { return CoreData.eMiniGame.MEMORY; } }

        #region Core

        public void InitCards(Renderer[] renderers)
        {
            var parent = cards[0].transform.parent.gameObject;
            parent.SetActive(true);

            // Uses half as many templates as slots, each instantiated twice. For example, 8
            // renderers give 4 pairs and 7 give 3.
            _cardsOnDesk = GetRandomCards(renderers.Length / 2, cards);

            // Each card gets a click trigger. Clicks from all cards merge into one stream that
            // passes the clicked card to OnClicked, and that subscription is added to
            // _subscriptions.
            _cardsOnDesk
                .Select(x => x.AddComponent<ObservablePointerClickTrigger>().OnPointerClickAsObservable().Select(_ => x))
                .Merge()
                .Subscribe(OnClicked)
                .AddTo(_subscriptions);

            _openedCards.Clear();
            SetupCards(ref renderers);
            parent.SetActive(false);
        }

        protected override void OnApplyHint()
        {
            // An already half-open selection is flipped back first, so the hint pair is not
            // matched against it.
            if (_firstSelectedCard != null)
            {
                UnSelectCard(_firstSelectedCard.transform);
                _firstSelectedCard = null;
            }
            OpenTwoCards().DoOnCompleted(() =>
            {
                if (_openedCards.Count == _cardsOnDesk.Count)
                {
                    AudioManager.PlaySound(AudioManager.eSound.MEMORY_WIN);
                    ShowWin();
                }
            }).Subscribe().AddTo(_subscriptions); 
        }

        #endregion

        public void ClearLevel()
        {
            _firstSelectedCard = null;
            _secondSelectedCard = null;

            // Stops pending UnSelectCard flip-back coroutines, which run on this component, before
            // their cards are destroyed.
            StopAllCoroutines();

            while (_cardsOnDesk.Count > 0)
            {
                Destroy(_cardsOnDesk[0]);
                _cardsOnDesk.RemoveAt(0);
            }
        }

        #region Card's work

        /// <summary>
        /// Partial Fisher-Yates over the templates: each pick is swapped to the front, so no
        /// template is chosen twice. numCards must not exceed cards.Count, or indexing runs past
        /// the list. The shared cards list is reordered as a side effect.
        /// </summary>
        private static List<GameObject> GetRandomCards(int numCards, List<GameObject> cards)
        {
            var randomCards = new List<GameObject>();
            for (int index = 0; index < numCards; index++)
            {
                var randomIndex = UnityEngine.Random.Range(index, cards.Count);
                randomCards.Add(Instantiate(cards[randomIndex]));
                randomCards.Add(Instantiate(cards[randomIndex]));
                var tempCard = cards[randomIndex];
                cards[randomIndex] = cards[index];
                cards[index] = tempCard;
            }
            return randomCards;
        }

        /// <summary>
        /// Full Fisher-Yates shuffle of the desk order, which also resets each card's local
        /// rotation.
        /// </summary>
        private void ShuffleCards()
        {
            for (int index = 0; index < _cardsOnDesk.Count; index++)
            {
                var randomIndex = UnityEngine.Random.Range(index, _cardsOnDesk.Count);
                var tempCard = _cardsOnDesk[randomIndex];
                _cardsOnDesk[randomIndex] = _cardsOnDesk[index];
                _cardsOnDesk[index] = tempCard;

                _cardsOnDesk[index].transform.localEulerAngles = Vector3.zero;
            }
        }

        /// <summary>
        /// Cards are shuffled and then placed on the renderer positions in order; a renderer left
        /// over by an odd count stays empty.
        /// </summary>
        private void SetupCards(ref Renderer[] renderers)
        {
            ShuffleCards();
            for (int index = 0; index < _cardsOnDesk.Count; index++)
            {
                _cardsOnDesk[index].transform.position = renderers[index].transform.position;
            }
        }

        #endregion

        #region Logic

        /// <summary>
        /// Ignores clicks while a check runs, clicks on matched cards and a repeat click on the
        /// card already chosen first.
        /// </summary>
        private void OnClicked(GameObject card)
        {
            if (!allowSelect)
                return;

            if (_openedCards.Contains(card))
            {
                return;
            }

            if (_firstSelectedCard != null && _firstSelectedCard == card)
            {
                return;
            }

            // SelectCard emits only once a second card is chosen. For a first card this callback
            // never runs, and only allowSelect is toggled off and on.
            SelectCard(card.transform)
                .DoOnSubscribe(() => allowSelect = false)
                .DoOnCompleted(() => allowSelect = true)
                .Subscribe(correct =>
                {
                    if (correct)
                    {
                        if (_openedCards.Count == _cardsOnDesk.Count)
                        {
                            AudioManager.PlaySound(AudioManager.eSound.MEMORY_WIN);
                            ShowWin();
                        }
                        else
                            ShowCorrectMove();
                    }
                    else
                    {
                        MakeMistake();
                    }
                });
        }

        protected override void OnShowHintDialog()
        {
        }

        protected override void OnDenyHint()
        {
        }

        #endregion


        #region Logic

        /// <summary>
        /// Picks a random unmatched pair on the main thread: unmatched cards are grouped by name,
        /// and the First and Last of the chosen group are its two copies. Both are selected in turn
        /// through SelectCard, so the second selection yields true.
        /// </summary>
        public IObservable<bool> OpenTwoCards()
        {
            return Observable.Start(() =>
            {
                return Enumerable.Except(_cardsOnDesk, _openedCards)
                                .GroupBy(x => x.name)
                                .Random();
            }, Scheduler.MainThread)
                .Select(x => Observable.Concat(
                    SelectCard(x.First().transform),
                        SelectCard(x.Last().transform)
                    ))
                .Switch()
                .DoOnSubscribe(() => allowSelect = false)
                .DoOnCompleted(() => allowSelect = true);

        }

        /// <summary>
        /// Cold sequence, so nothing happens until it is subscribed. The first part flips the card
        /// and fills the next empty selection slot; the second part waits 0.35 s and then resolves
        /// the pair.
        /// </summary>
        public IObservable<bool> SelectCard(Transform t)
        {
            return Observable.Concat(
                Observable.Create<bool>(observable =>
                {
                    t.GetComponent<Animation>().Play("card_down");
                    AudioManager.PlaySound(AudioManager.eSound.MEMORY_TURN);

                    if (_firstSelectedCard == null)
                        _firstSelectedCard = t.gameObject;
                    else
                        _secondSelectedCard = t.gameObject;

                    // A match known at flip time resets the timer and the mistake count at once,
                    // before the delayed check.
                    if (_firstSelectedCard && _secondSelectedCard && _firstSelectedCard.name == _secondSelectedCard.name)
                    {
                        ResetTimer();
                        ResetMistakes();
                    }

                    observable.OnCompleted();
                    return Disposable.Empty;
                }),
                CheckSelectedCards(.35f));
        }

        private void UnSelectCard(Transform t)
        {
            StartCoroutine(t.GetComponent<Animation>().Play("card_wrong", false, () => { }));
        }

        /// <summary>
        /// Empty plus Delay only postpones completion, so the check runs time seconds after
        /// subscription. It emits true for a match, false for a mismatch and nothing when fewer
        /// than two cards are selected; in both emitting cases the two selection slots are cleared.
        /// </summary>
        IObservable<bool> CheckSelectedCards(float time)
        {
            return Observable.Concat(Observable.Empty<bool>()
                .Delay(TimeSpan.FromSeconds(time)),
                Observable.Create<bool>((observable) =>
                {
                    if (_firstSelectedCard != null && _secondSelectedCard != null)
                    {
                        if (_firstSelectedCard.name == _secondSelectedCard.name)
                        {
                            _firstSelectedCard.GetComponent<Animation>().Play("card_correct");
                            _secondSelectedCard.GetComponent<Animation>().Play("card_correct");

                            AudioManager.PlaySound(AudioManager.eSound.MEMORY_CORRECT_TURN);

                            _openedCards.Add(_firstSelectedCard);
                            _openedCards.Add(_secondSelectedCard);

                            observable.OnNext(true);
                        }
                        else
                        {
                            AudioManager.PlaySound(AudioManager.eSound.MEMORY_WRONG_TURN);

                            UnSelectCard(_firstSelectedCard.transform);
                            UnSelectCard(_secondSelectedCard.transform);

                            observable.OnNext(false);
                        }

                        _firstSelectedCard = _secondSelectedCard = null;
                    }

                    observable.OnCompleted();
                    return Disposable.Empty;
                })
            );
        }
        #endregion
    }

    #region Extension methods

    public static class Utility
    {
        /// <summary>
        /// Only a three-argument call reaches this extension; one-argument calls use Animation's
        /// own Play.
        /// </summary>
        public static IEnumerator Play(this Animation animation, string clipName, bool useTimeScale, Action onComplete)
        {
            bool isPlaying = true;
            // Advances the clip by real elapsed time, calling Sample each frame, so playback does
            // not depend on Time.timeScale. A 0.5 s clip finishes after roughly 0.5 s of frames,
            // while a clip with wrapMode Loop restarts at 0 and never completes.
            if (!useTimeScale)
            {
                AnimationState currState = animation[clipName];
                float progressTime = 0F;
                float timeAtLastFrame = 0F;
                animation.Play(clipName);
                timeAtLastFrame = Time.realtimeSinceStartup;
                while (isPlaying)
                {
                    float timeAtCurrentFrame = Time.realtimeSinceStartup;
                    float deltaTime = timeAtCurrentFrame - timeAtLastFrame;
                    timeAtLastFrame = timeAtCurrentFrame;

                    progressTime += deltaTime;
                    currState.normalizedTime = progressTime / currState.length;
                    animation.Sample();
                    if (progressTime >= currState.length)
                    {
                        if (currState.wrapMode != WrapMode.Loop)
                        {
                            isPlaying = false;
                        }
                        else
                        {
                            progressTime = 0.0f;
                        }
                    }

                    yield return new WaitForEndOfFrame();
                }
                yield return null;
            }
            else
            {
                // With useTimeScale true, the clip is only started and onComplete runs immediately
                // without waiting for it.
                animation.Play(clipName);
            }
            if (onComplete != null) onComplete();
        }

    }

    #endregion
}
