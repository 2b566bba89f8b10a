/*
 * Base class for a mini-game scene: Start finds the shared UI popups, wires their callbacks,
 * records the active mini-game and runs either the tutorial or the game. Subclasses fill the
 * abstract hooks and report progress through MakeMistake, ShowHint and ShowWin, while Update runs
 * a hint timer that opens the hint dialog after _hintTime seconds. Finishing the tutorial, Restart
 * and NextLevel all go through StartGameWithLoading, which fades out the screen, rebuilds the
 * level and fades back. Session subscriptions share _subscriptions, cleared when a tutorial, game
 * or win begins.
 */
using DG.Tweening;
using System.Collections.Generic;
using System;
using UnityEngine;

using SubscriptionsColletion = System.Collections.Generic.ICollection<System.IDisposable>;
using UniRx;

namespace MiniGames
{
    public abstract class MiniGame : MonoBehaviour, IDialogCallbacks, IWinDialogCallbacks
    {
        /// <summary>
        /// Clear disposes the current session's entries but keeps the collection usable; OnDestroy
        /// disposes it for good.
        /// </summary>
        protected CompositeDisposable _subscriptions = new CompositeDisposable();

        protected GeneralTutorial Tutorial;
        
        private WinDialog _winDialog;
        private HintDialog _hintDialog;
        private MiniGameTopPanel _topPanel;
        private CorrectMoveDialog _correctMoveDialog;
        private TelvavelSpeakDialog _telvavelSpeakDialog;

        protected abstract void OnTutorialPrepareScreen();
        protected abstract void OnStartGame();

        protected abstract CoreData.eMiniGame ActiveMiniGame { get; }

        [SerializeField] private float _hintTime = 20f;
        [SerializeField] private int _debugLevel = -1;
        private int _mistakesMade;
        private bool _hintUsed;
        private float _timeLeft;
        private bool _hintTimerPaused;

        protected void ShowCorrectMove (int numTween = -1, bool needVoice = true)
        {
            _correctMoveDialog.Show(numTween, needVoice);
        }

        /// <summary>
        /// While this is true StartTutorial and ShowWin return at once and ShowHint only zeroes the
        /// timer, so popups never stack.
        /// </summary>
        protected bool IsAnyWindowActive 
        {
            get 
            {
                return _winDialog.gameObject.activeInHierarchy 
                    || _hintDialog.gameObject.activeInHierarchy 
                    || Tutorial.IsActive
                    || _telvavelSpeakDialog.gameObject.activeInHierarchy;
            }
        }
        
        /// <summary>
        /// A MiniGameUI and a GeneralTutorial must exist in the scene; popup-using members depend
        /// on this having run in Start.
        /// </summary>
        private void GrabPopups()
        {
            MiniGameUI ui = FindObjectOfType<MiniGameUI>();
            Tutorial = FindObjectOfType<GeneralTutorial>();
            _winDialog = ui.WinDialog;
            _hintDialog = ui.HintDialog;
            _topPanel = ui.MiniGameTopPanel;
            _correctMoveDialog = ui.CorrectMoveDialog;
            _telvavelSpeakDialog = ui.TelvavelSpeakDialog;
        }

        private void Start()
        {
            GrabPopups();
            
            _hintDialog.SubscribeCallbacks(this);
            _winDialog.SetCallbacks(this);
            _winDialog.BackClicked += BackToMenu;

            // Tied to the game object rather than _subscriptions, so these survive the Clear calls
            // at each game or tutorial start.
            _topPanel.TutorialClicked
                .Subscribe(_ =>
                {
                    GVStatistics.Instance.TutorialShowClickEvent(ActiveMiniGame.ToString());
                    StartTutorial(false);
                }).AddTo(gameObject);

            _topPanel.BackClicked
                .Subscribe(_ => OnBackClicked())
                .AddTo(gameObject);

            CoreData.Instance.activeMiniGame = ActiveMiniGame;

            if (CoreData.Instance.IsTutorialComplete(ActiveMiniGame))
            {
                StartGame();
            }
            else
            {
                StartTutorial(true);
            }
        }

        private void OnDestroy ()
        {
            _subscriptions.Dispose();
            if (_winDialog)
            {
                _winDialog.BackClicked -= BackToMenu;
            }
        }

        private bool CanGoBack
        {
            // Back is refused while the top panel is hidden, as during tutorial preparation and
            // after a win, or when a subclass's condition is false.
            get { return CustomBackBlockCondition && _topPanel.IsActive; }
        }

        protected virtual bool CustomBackBlockCondition
        {
            get { return true; }
        }
        
        private void OnBackClicked()
        {
            if (!CanGoBack) return;
            
            BackToMenu();
        }

        private void OnDisable()
        {
            _hintDialog.UnSubscribeCallbacks(this);
        }

        private void StartTutorial(bool firstLaunch)
        {
            if (IsAnyWindowActive) return;
            
            // When the tutorial sequence completes, StartGameWithLoading starts play; errors are
            // only logged.
            _subscriptions.Clear();
            PauseHintTimer(true);
            Tutorial.StartTutorial(firstLaunch)
                .DoOnSubscribe(OnTutorialStarted)
                .DoOnCompleted(StartGameWithLoading)
                .Subscribe(_ => { }, e => Debug.LogException(e))
                .AddTo(_subscriptions);
        }

        protected virtual void OnTutorialStarted() {}

        private void StartGame()
        {
            // Per-attempt state is reset before the subclass hook: dialogs hidden, hint flag
            // cleared, timer zeroed and running, and DOTween.KillAll(false) stops all tweens
            // without completing them.
            _subscriptions.Clear();
            _winDialog.Hide();
            _hintDialog.Hide();
            _hintUsed = false;
            ShowTopPanel(true);
            AudioManager.StopAllSounds();
            ResetTimer();
            PauseHintTimer(false);
            DOTween.KillAll(false);

            OnStartGame();
        }
        
        public void TutorialPrepareScreen()
        {
            ShowTopPanel(false);
            OnTutorialPrepareScreen();
        }

        protected int CurrentLevel
        {
            // In the editor a _debugLevel of 0 or more replaces the saved level; Restart and
            // NextLevel still log nActiveLevel.
            get { return Application.isEditor && _debugLevel > -1 ? _debugLevel : CoreData.Instance.nActiveLevel; }
        }

        public void Restart()
        {
            OnRestart();
            
            GVStatistics.Instance.StartMiniGameEvent(ActiveMiniGame.ToString(), 
                                                   CoreData.Instance.nActiveLevel, 
                                                   CoreData.Instance.GetLevelStatus(ActiveMiniGame, CoreData.Instance.nActiveLevel).ToString(), 
                                                   GVStatistics.eStartMinigameLocation.RESTART_LEVEL);
            StartGameWithLoading();
        }

        private void StartGameWithLoading()
        {
            // Concat runs in order: fade in, Release on the next frame, StartGame on the frame
            // after, fade out. It is tied to the game object because StartGame clears
            // _subscriptions midway and would otherwise cancel the fade-out.
            Observable.Concat<Unit>(SceneFadeTransition.FadeIn(),
                Observable.DoOnSubscribe(Observable.NextFrame(), Release),
                Observable.DoOnSubscribe(Observable.NextFrame(), StartGame),
                SceneFadeTransition.FadeOut())
                .Subscribe()
                .AddTo(gameObject);
        }

        protected virtual void OnRestart() {}

        public void NextLevel()
        {
            OnNextLevel();
            
            // Advanced before logging, so finishing level 4 reports level 5.
            int nextLevel = CoreData.Instance.nActiveLevel + 1;
            CoreData.Instance.SetNumActiveLevel(nextLevel);

            GVStatistics.Instance.StartMiniGameEvent(ActiveMiniGame.ToString(), 
                                                   CoreData.Instance.nActiveLevel, 
                                                   CoreData.Instance.GetLevelStatus(ActiveMiniGame, CoreData.Instance.nActiveLevel).ToString(), 
                                                   GVStatistics.eStartMinigameLocation.NEXT_LEVEL);
            StartGameWithLoading();
        }
        
        protected void Release()
        {
            OnRelease();
            GC.Collect();
        }

        protected virtual void OnRelease() {}
        protected virtual void OnNextLevel() {}

        /// <summary>
        /// Using a hint marks the level as helped, so the win records COMPLETE_WITH_HELP rather than
        /// COMPLETE_WITHOUT_HELP.
        /// </summary>
        public void Apply()
        {
            _hintUsed = true;
            // Mistakes restart from zero, so three more are needed before MakeMistake reopens the
            // hint; the timer zeroed in ShowHint resumes.
            _mistakesMade = 0;
            _hintDialog.Hide();
            PauseHintTimer(false);
            GVStatistics.Instance.UseHintEvent(ActiveMiniGame.ToString(), CurrentLevel);
            OnApplyHint();
        }

        public void Deny()
        {
            // Like Apply except _hintUsed is left unchanged.
            _mistakesMade = 0;
            _hintDialog.Hide();
            PauseHintTimer(false);
            OnDenyHint();
        }

        protected abstract void OnApplyHint();

        protected void Update()
        {
            // With the default 20, twenty unpaused seconds trigger ShowHint, which zeroes
            // _timeLeft; if a window is open, the next try comes a full interval later.
            if (!_hintTimerPaused)
            {
                _timeLeft += Time.deltaTime;
                if (_timeLeft >= _hintTime)
                {
                    ShowHint();
                }
            }

            if (Application.isEditor && Input.GetKeyDown(KeyCode.W))
            {
                ShowWin();
            }
            
            OnUpdate();
        }

        protected virtual void OnUpdate() { }
        protected virtual void OnDenyHint() { }

        protected void ResetMistakes()
        {
            _mistakesMade = 0;
        }

        protected void MakeMistake()
        {
            _mistakesMade++;
            // Fires only on exactly the third mistake since the last reset.
            if (_mistakesMade == 3)
            {
                ShowHint();
            }
        }

        protected void ResetTimer()
        {
            _timeLeft = 0;
        }

        public void PauseHintTimer(bool paused)
        {
            _hintTimerPaused = paused;
        }

        protected void ShowHint()
        {
            if (IsAnyWindowActive)
            {
                ResetTimer();
                return;
            }
                
            ResetTimer();
            PauseHintTimer(true);
            _hintDialog.Show();
            OnShowHintDialog();
        }

        protected virtual void OnShowHintDialog() {}

        private void BackToMenu()
        {
            AudioManager.StopAllSounds();
            AudioManager.StopTelvavelVoice();
            // The main menu reopens on this mini-game's window after the scene loads.
            CoreData.Instance.mainMenuStartWindow = CoreData.Instance.MainMenuWindowForMiniGame(ActiveMiniGame);
            SceneFadeTransition.LoadLevel("MainMenu");
            GVStatistics.Instance.ExitFromGameEvent(CoreData.Instance.activeMiniGame.ToString(), CoreData.Instance.nActiveLevel);
        }

        protected IObservable<Unit> PlayClip(string clip)
        {
            return _telvavelSpeakDialog.Show(clip);
        }
        
        protected void ShowWin()
        {                  
            if (IsAnyWindowActive) return;
            
            ResetMistakes();

            _subscriptions.Clear();
            PauseHintTimer(true);
            ShowTopPanel(false);
            // Winning level 7 without a hint stores COMPLETE_WITHOUT_HELP for 7 and OPEN for 8;
            // the hidden top panel also blocks back navigation under the win dialog.
            CoreData.Instance.SetLevelStatus(ActiveMiniGame, CurrentLevel, _hintUsed ? CoreData.eLevelStatus.COMPLETE_WITH_HELP : CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP);
            CoreData.Instance.SetLevelStatus(ActiveMiniGame, CurrentLevel + 1, CoreData.eLevelStatus.OPEN);
            _winDialog.Init(_hintUsed);
        }
        
        protected void ShowTopPanel(bool state)
        {
            _topPanel.Show(state);
        }
    }
}
