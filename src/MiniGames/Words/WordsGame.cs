/*
 * Runs one round of the word mini game. Init builds a Word for the level and hands it to the mover
 * and both panels, and UniRx chains drive the intro, game and win screens. Dropped letters come in
 * through OnLetterDropped. A letter either flies into its matching slot and is recorded as
 * correct, or counts as a mistake and goes back to the letter panel. Hints and the tutorial's
 * solution demo share HintLetter. Every subscription is added to _subscriptions.
 */
using DG.Tweening;
using System;
using System.Linq;
using UniRx;
using UnityEngine;

namespace MiniGames.Words
{
	public class WordsGame : MiniGame
	{
		[SerializeField] 
		private WordGameConfig _wordGameConfig;
		
		[SerializeField]
		private WordFactory _wordFactory;

		[SerializeField]
		private LetterMover _wordMover;

		[SerializeField]
		private UnusedLetterPanel _letterPanel;

		[SerializeField]
		private WordPanel _wordPanel;

		[SerializeField] 
		private AlphaScreen _intro;

		[SerializeField]
		private GameScreen _game;

		[SerializeField] 
		private AlphaScreen _win;

		private LetterDragManager _letterDragManager = new LetterDragManager();

		private Word _word;

		[Header("Параметры анимаций")]
		[SerializeField]
		[Tooltip("Время задержки между  буквами при падении в панель")]
		private float _delayBetweenLetter = 0.4f;

		[Tooltip("Время падения буквы в нижнюю панель")]
		[SerializeField] 
		private float _fallTime = 1f;

		[Tooltip("Время полета буквы в правильное место при подсказке")]
		[SerializeField] 
		private float _hintFlyTime = 1f;

		[Tooltip("Время фейда буквы в панели")]
		[SerializeField] 
		private float _fadeTime = 0.2f;

		[Tooltip("Время полета буквы на правильное место (для того чтобы буква не моментально вставлялась в слот)")]
		[SerializeField] 
		private float _correctFlyTime = 0.2f;

		[Tooltip("Время фейда буквы на правильное место (для того чтобы буква не моментально вставлялась в слот)")]
		[SerializeField] 
		private float _fadeAfterFlyTime = 0.2f;

		[SerializeField]
		[Tooltip("Время показа стартового экрана перед началом игры")]
		private float _introShowTime = 2f;

		[Tooltip("Время показа финального экрана перед показом попапа победы")]
		[SerializeField] 
		private float _winShowTime = 2f;

		private void Awake()
		{
		}

		protected override void OnTutorialPrepareScreen()
		{
			// The tutorial always plays the first level's word.
			Init(_wordGameConfig.LevelWords[0]);
			_intro.HideInstant();
			_game.ShowInstant();
			_win.HideInstant();
		}

		private void Init(WordGameLevel level)
		{
			if (_word != null)
			{
				// The previous word's letters are destroyed before a new word is built.
				_word.DestroyLetters();
			}

			_word = _wordFactory.GetWord(level);
			
			_wordMover.Init(_letterDragManager, _word);
			_letterPanel.Init(_word);
			_wordPanel.Init(_word);

			_game.SetPicture(_word.Picture);
		}

		protected override void OnStartGame()
		{
			_intro.ShowInstant();
			_game.HideInstant();
			_win.HideInstant();
			
			var level = _wordGameConfig.LevelWords[CurrentLevel];
			Init(level);

			_letterDragManager.Init(_word.Letters.Select(x => x));

			// On levels other than Fall, the shuffled letters appear in the panel at once. On Fall
			// levels they drop in after the intro.
			if (_word.Type != WordGameLevel.GameType.Fall)
			{
				ShowLetterInPanelInstant(_word);
			}

			// After _introShowTime, the intro fades out while the game screen shows. The letter
			// fall runs only once that show has finished.
			_intro.Hide()
				.Merge(_game.Show().Concat(ShowLetterFall(_word)))
				.DelaySubscription(TimeSpan.FromSeconds(_introShowTime))
				.Subscribe()
				.AddTo(_subscriptions);
			
			// First(x => x) reacts only to the first time the word is complete. Switch plays the
			// win and hide transitions, and Win runs when this chain completes after the delay.
			_word.IsWordComplete
				.First(x => x)
				.Select(_ => _win.Show().Merge(_game.Hide()))
				.Switch()
				.Delay(TimeSpan.FromSeconds(_winShowTime))
				.DoOnCompleted(Win)
				.Subscribe(_ => { }, e => { Debug.LogException(e); })
				.AddTo(_subscriptions);
		}

		public void OnLetterDropped(Letter letter)
		{
			LetterPlace place;
			if (_wordPanel.IsInsideCorrectLetter(letter, out place))
			{
				// A correct drop clears the mistake count and the timer before the letter flies
				// in.
				ResetMistakes();
				ResetTimer();
				place.AddLetter(letter, _correctFlyTime, _fadeAfterFlyTime)
					.DoOnCompleted(() =>
					{
						_word.AddCorrectLetter(letter);
						AudioManager.PlaySound(AudioManager.eSound.PUZZLE_INTERACTIVE);
						// After every third correct letter, for example the 3rd or the 6th, a
						// correct move is shown unless the word is already done.
						if (!_word.IsWordComplete.Value && _word.CorrectLetters.Count%3 == 0)
						{
							ShowCorrectMove(-1, true);
						}
					})
					.Subscribe(_ => { }, e => { Debug.LogException(e); })
					.AddTo(_subscriptions);
			}
			else
			{
				MakeMistake();
				// The mistake always counts. The letter blinks only when it was dropped over some
				// shown slot.
				if (_wordPanel.IsInsidePlace(letter))
				{
					letter.BlinkWrong();
				}
				AudioManager.PlaySound(AudioManager.eSound.PUZZLE_FALLING);
				_letterPanel.ReturnToPanel(letter)
					.Subscribe()
					.AddTo(_subscriptions);
			}
		}

		protected override CoreData.eMiniGame ActiveMiniGame
		{
			get { return CoreData.eMiniGame.Words; }
		}

		public Word Word
		{
			get
			{
				return _word;
			}
		}

		protected override void OnApplyHint()
		{
			// The hinted letter is picked at random from the letters not yet placed correctly.
			var targetLetter = _word.Letters.Except(_word.CorrectLetters).Random();
			HintLetter(targetLetter)
				.DoOnCompleted(() =>
				{
					_word.AddCorrectLetter(targetLetter);
				})
				.Subscribe()
				.AddTo(_subscriptions);
		}

		public IObservable<Unit> ShowSolution(Word word)
		{
			// Zip pairs each tick with the next letter, so letters are released every
			// _delayBetweenLetter seconds. Concat then runs their hint flights strictly one after
			// another.
			return Observable.Interval(TimeSpan.FromSeconds(_delayBetweenLetter))
				.Select(_ => Unit.Default)
				.Zip(word.Letters.ToObservable(), (l, r) => r)
				.Select(x => HintLetter(x))
				.Concat()
				.Select(_ => Unit.Default);
		}

		public IObservable<Unit> HintLetter(Letter letter)
		{
			// With repeated characters, this always takes the first matching slot.
			var place = _wordPanel.Places.First(x => x.TargetLetter == letter.Character);
			return place.AddLetter(letter, _hintFlyTime, _fadeTime);
		}

		private void Win()
		{
			AudioManager.PlaySound(AudioManager.eSound.WAGONS_WIN);
			ShowWin();
		}

		protected override void OnUpdate()
		{
		}

		protected override void OnDenyHint()
		{
		}

		private void ShowLetterInPanelInstant(Word word)
		{
			foreach (var letter in word.Letters.Shuffle())
			{
				_letterPanel.AddLetterInstant(letter);
			}
		}
		
		public IObservable<Unit> ShowLetterFall(Word word)
		{
			if (word.Type != WordGameLevel.GameType.Fall)
			{
				// An empty stream lets the intro chain finish as soon as the game screen has
				// shown.
				return Observable.Empty<Unit>();
			}

			// Merge lets the falls overlap. With a 0.4 s delay and a 1 s fall, letters start at
			// 0.4, 0.8 and 1.2 s, so three are in the air at 1.2 s.
			return Observable.Interval(TimeSpan.FromSeconds(_delayBetweenLetter))
				.Select(_ => Unit.Default)
				.Zip(word.Letters.ToObservable(), (l, r) => r)
				.Select(x => _letterPanel.AddLetter(x, _fallTime))
				.Merge()
				.Select(_ => Unit.Default);
		}
	}
}
