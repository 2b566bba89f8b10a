/*
 * Runs the kitchen mini-game. A level picks the hero, the quest items loaded into the
 * refrigerator, and how many edible and non-edible items must be handled. Dropped items are
 * checked against the quest and, if accepted, tweened by Absorb into the child area or the trash
 * bin, filling the matching progress bar; the game is won when both bars are full. The
 * refrigerator's RandomQuestItem value is the current target, driving the spoken prompts, the
 * in-order check and hints.
 */
using System;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace MiniGames.Kitchen
{
    public class KitchenGame : MiniGame
    {
        private const string KitchenEating = "Kitchen_eating";
        private const string KitchenRight = "Kitchen_Right_1";
        private const string KitchenBox = "Kitchen_Box";
        private const string KitchenWin = "Kitchen_Win";
        private const string KitchenSelectItem = "Kitchen_select_item_2";

        [SerializeField] private KitchenProgressBar _eatableProgressBar;
        [SerializeField] private KitchenQuestShow _kitchenQuestShow;
        [SerializeField] private KitchenHeroManager _kitchenHeroManager;
        [SerializeField] private KitchenTrashBin _trashBin;
        [SerializeField] private KitchenProgressBar _noEatableProgressBar;
        [SerializeField] private Refrigerator _refrigerator;
        [SerializeField] [FormerlySerializedAs("childDropArea")] private Transform _childDropArea;
        [SerializeField] [FormerlySerializedAs("trashDropArea")] private Transform _trashDropArea;
        [SerializeField] private KitchenLevelManager _levelManager;

        public bool IsAlive
        {
            // False while the quest is being read aloud or any window is open; drags, presses and
            // repeats check it.
            get { return !_kitchenQuestShow.IsQuestReading && !IsAnyWindowActive; }
        }

        public bool OrderIsImportant { get; private set; }

        public KitchenLevelManager.eHero Hero
        {
            get { return _kitchenHeroManager.Current; }
        }

        public KitchenHeroManager HeroManager
        {
            get { return _kitchenHeroManager; }
        }

        protected override void OnApplyHint()
        {
            // A hint consumes the current quest item as if it had been dropped, without the
            // right-answer sound or the timer and mistake resets. The subscription starts one
            // frame later, and its completion checks for a win without correct-move feedback.
            var targetItem = _refrigerator.RandomQuestItem.Value.Item;
            Eat(targetItem).DelayFrameSubscription(1)
                .Subscribe(_ => { }, () => CheckWin(false))
                .AddTo(_subscriptions);
        }

        protected override void OnUpdate() {}

        protected override void OnDenyHint() {}

        protected override void OnStartGame()
        {
            var activeQuest = _levelManager.levels[CurrentLevel];
            var isCat = activeQuest.hero == KitchenLevelManager.eHero.CAT;
            InitRefrigerator(activeQuest);

            _trashBin.Clear();
            _kitchenQuestShow.Init(CurrentLevel);
            OrderIsImportant = activeQuest.orderIsImportent;
            // Only the first non-null quest item is read in full by ReadFirst; Switch subscribes
            // to the observable it returns.
            _refrigerator.RandomQuestItem.Where(x => x != null).First()
                .Select(targetItem => _kitchenQuestShow.ReadFirst(targetItem.Item.Sprite, targetItem.Item.ClipKey, isCat))
                .Switch()
                .Subscribe(_ => {})
                .AddTo(_subscriptions);

            if (OrderIsImportant)
            {
                // With ordered quests, each later non-null target is announced as it becomes
                // current: the cat variant gets its sprite, the kid variant its clip key. With A,
                // then B, then C, A goes through ReadFirst, and B and C through this stream.
                _refrigerator.RandomQuestItem.Where(x => x != null).Skip(1)
                    .SelectMany(targetItem => isCat 
                        ? _kitchenQuestShow.PlayCatItem(targetItem.Item.Sprite) 
                        : _kitchenQuestShow.PlayKidItem(targetItem.Item.ClipKey))
                    .Subscribe(_ => {})
                    .AddTo(_subscriptions);
            }
        }

        protected override CoreData.eMiniGame ActiveMiniGame
        {
            get { return CoreData.eMiniGame.KITCHEN; }
        }

        [UsedImplicitly]
        public KitchenDragDropItem DraggingItem { get; set; }

        public void InitRefrigerator(KitchenLevelData levelData)
        {
            _kitchenHeroManager.ShowHero(levelData.hero);
            _eatableProgressBar.SetAmount(levelData.edibleInQuest);
            _noEatableProgressBar.SetAmount(levelData.noEdibleInQuest);
            // ActiveQuest chooses this level's items from the full item list, limited by the
            // refrigerator's capacity.
            var items = levelData.ActiveQuest(_levelManager.kitchenItems, _refrigerator.Capacity);
            _refrigerator.Init(items);
        }


        protected override void OnTutorialPrepareScreen()
        {
            _kitchenQuestShow.ShowBubble(false);
        }


        public bool DropItemOnCharacter(KitchenItem item)
        {
            // Any non-quest item counts as a mistake and is refused, whatever its type.
            if (!item.IsQuest)
            {
                MakeMistake();
                return false;
            }

            // Accepted only for food items that pass IsInOrder. Acceptance resets the timer and
            // mistakes and starts the eat tween, whose completion checks for a win. The return
            // value tells the dragged icon whether to go back to its slot.
            if ((item.type != KitchenItem.eType.NO_EATABLE && item.type != KitchenItem.eType.TOY) && IsInOrder(item))
            {
                PlayInteractiveSoundByName(KitchenRight);
                ResetTimer();
                ResetMistakes();
                EatEatable(item).DoOnCompleted(() => CheckWin())
                    .Subscribe(_ => { })
                    .AddTo(_subscriptions);
                return true;
            }

            Debug.LogWarning("Wrong Item!");
            MakeMistake();
            return false;
        }

        private void CheckWin(bool showZenrivia = true)
        {
            var victory = IsVictory();
            if (victory)
            {
                _kitchenQuestShow.ShowBubble(false);
                PlayInteractiveSoundByName(KitchenWin);
                ShowWin();
            }
            else if (showZenrivia)
            {
                ShowCorrectMove();
            }
        }

        protected override void OnShowHintDialog()
        {
            // A dragged icon is sent back to its anchor so it is not left mid-drag while the hint
            // dialog shows.
            if (DraggingItem != null)
                DraggingItem.ReturnToList();
        }

        private IObservable<Unit> EatEatable(KitchenItem item)
        {
            // The eatable bar and the eating sound update only once the tween to the child area
            // completes.
            return Absorb(item, _childDropArea, 0.5f, 0.2f)
                .DoOnCompleted(() =>
                {
                    _eatableProgressBar.AddOne();
                    PlayInteractiveSoundByName(KitchenEating);
                });
        }

        public IObservable<Unit> Eat(KitchenItem item)
        {
            // Routes by type: toys and non-edibles go to the trash, everything else is fed to the
            // character.
            return item.type == KitchenItem.eType.NO_EATABLE || item.type == KitchenItem.eType.TOY
                ? EatNotEatable(item)
                : EatEatable(item);
        }

        public bool DropItemIntoTrash(KitchenItem kItem)
        {
            if(!kItem.IsQuest)
            {
                MakeMistake();
                return false;
            }
            
            // Mirrors DropItemOnCharacter: only toys and non-edibles that pass IsInOrder are
            // accepted here, and food put in the trash is a mistake.
            if ((kItem.type == KitchenItem.eType.NO_EATABLE || kItem.type == KitchenItem.eType.TOY))
            {
                if (IsInOrder(kItem))
                {
                    PlayInteractiveSoundByName(KitchenRight);
                    ResetTimer();
                    ResetMistakes();
                    EatNotEatable(kItem)
                        .DoOnCompleted(() => CheckWin())
                        .Subscribe(_ => { })
                        .AddTo(_subscriptions);
                    return true;
                }
            }

            Debug.LogWarning("Wrong Item!");
            MakeMistake();
            return false;
        }

        private IObservable<Unit> EatNotEatable(KitchenItem item)
        {
            // Targets the trash bin's free slot and asks Absorb to register the icon with the bin.
            return Absorb(item, _trashBin.FreePosition, 0.5f, 0.2f, true)
                .DoOnCompleted(() =>
                {
                    _noEatableProgressBar.AddOne();
                    PlayInteractiveSoundByName(KitchenBox);
                });
        }


        [UsedImplicitly]
        public bool IsInOrder(KitchenItem targetItem)
        {
            // Unordered levels accept any quest item; ordered ones accept only the item currently
            // held in RandomQuestItem.
            if (!OrderIsImportant)
                return true;

            var item = _refrigerator.RandomQuestItem.Value.Item;
            return item == targetItem;
        }

        public bool IsVictory()
        {
            return _eatableProgressBar.Full && _noEatableProgressBar.Full;
        }

        public IObservable<Unit> Absorb(KitchenItem item, Transform target, float time, float delay, bool addToBin = false)
        {
            // Cold observable: nothing happens until subscription. Subscribing finds the item's
            // icon, sets its depth to 3, and starts a timescale-independent move to the target.
            // Completion fires after the item is killed in the refrigerator; disposing the
            // subscription kills the tween, so neither happens.
            return Observable.Create<Unit>(observable =>
            {
                var dragItem = _refrigerator.ByItem(item);
                dragItem.icon.depth = 3;

                if (addToBin)
                {
                    _trashBin.Add(dragItem, _trashBin.FreePosition);
                }
                else
                {
                    // Eating shows EAT_UP at once and schedules NORMAL 0.15 s later through
                    // KitchenHeroManager's timer.
                    HeroManager.SetEmotion(global::HeroManager.eEmotion.EAT_UP, true);
                    HeroManager.SetEmotion(global::HeroManager.eEmotion.NORMAL, true, 0.15f);
                }

                var tween = dragItem.transform.DOMove(target.position, time)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        _refrigerator.Kill(item);
                        observable.OnCompleted();
                    });

                return Disposable.Create(() => tween.Kill());
            });
        }


        public void RepeatCurrentQuest()
        {
            if(!IsAlive)
                return;
            
            // Replays the current target's clip; the quest display also gets the ordering flag and
            // whether the hero is the cat.
            var item = _refrigerator.RandomQuestItem.Value.Item;
            string clipName = item.ClipKey;
            KitchenLevelData activeQuest = _levelManager.levels[CurrentLevel];
            var isCat = activeQuest.hero == KitchenLevelManager.eHero.CAT;
            _kitchenQuestShow.RepeatQuest(clipName, OrderIsImportant, isCat)
                .Subscribe(_ => {  })
                .AddTo(_subscriptions);
        }

        public void PlayInteractiveSoundByName(string soundName)
        {
            // Tries the exact name first, then a numbered variant: a suffix of 1 to 3, then 1 or
            // 2, since Random.Range's int upper bound is exclusive. A missing "Kitchen_Box" may
            // resolve to "Kitchen_Box_2"; if nothing matches, no sound plays.
            int num = AudioManager.GetSoundClipNumWithName(AudioManager.eSound.KITCHEN_INTERACTIVE, soundName);
            if (num == -1)
            {
                var repeatNumber = Random.Range(1, 4);
                num = AudioManager.GetSoundClipNumWithName(AudioManager.eSound.KITCHEN_INTERACTIVE,
                    soundName + "_" + repeatNumber);
            }

            if (num == -1)
            {
                var repeatNumber = Random.Range(1, 3);
                num = AudioManager.GetSoundClipNumWithName(AudioManager.eSound.KITCHEN_INTERACTIVE,
                    soundName + "_" + repeatNumber);
            }

            if (num != -1)
                AudioManager.PlaySound(AudioManager.eSound.KITCHEN_INTERACTIVE, num, false);
        }

        public void OnItemPress(KitchenDragDropItem kitchenDragDropItem)
        {
            PlayInteractiveSoundByName(KitchenSelectItem);
            // The item's description is voiced only on unordered levels or for the cat, and only
            // when no such voice is already playing.
            if (!OrderIsImportant || Hero == KitchenLevelManager.eHero.CAT)
            {
                if (!AudioManager.IsZenriviaVoice())
                {
                    AudioManager.PlayZenriviaVoiceEmpty(kitchenDragDropItem.Item.DescClipKey);
                }
            }
        }
    }
}
