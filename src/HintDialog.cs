/*
 * Shows a modal hint prompt and pauses the game while its object is active. Show activates the
 * object and plays the position and alpha tweens forward. Hide plays them backward and clears
 * IsDialogVisible, and CompleteAnimation then deactivates the object. One yes or no answer is
 * accepted per Show, through OnApplyedClicked, OnDeniedClicked or Enter, and is pushed to
 * UserChoice; outside skip mode it also raises Applyed or Denyied. OnEnable and OnDisable set
 * Time.timeScale to 0 and 1, so the pause follows the object's active state.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
    
    /// <summary>
    /// Диалоговое окно по подсказкам.
    /// </summary>
    public class HintDialog : MonoBehaviour
    {
        [SerializeField] private TweenPosition[] tweensPosition;

        [SerializeField] private TweenAlpha[] tweensAlpha;

        public event Action Applyed;

        public event Action Denyied;

        /// <summary>
        /// Изменено состояние(видим/невидим).
        /// </summary>
        public IObservable<bool> StateChanged
        {
          get
          {
            // Each get builds a new merged stream that gives true on every enable and false on
            // every disable of this object.
            return Observable.Merge(this.gameObject.OnEnableAsObservable().Select(_ => true), this.gameObject.OnDisableAsObservable().Select(_ => false));
          }
        }

        /// <summary>
        /// Видимость диалога.
        /// </summary>
        public readonly ReactiveProperty<bool> IsDialogVisible = new BoolReactiveProperty();
        
        /// <summary>
        /// Была ли уже нажата кнопка.
        /// </summary>
        private bool _wasClicked;

        private IDisposable _speech;

        private bool _skipMode;

        public void Show(bool skipSound = false, bool skip = false)
        {
            // Because an object that is still active is also refused, a Show issued after Hide but
            // before CompleteAnimation is dropped.
            if (IsDialogVisible.Value || gameObject.activeSelf)
                return;
            
            // Reset before anything plays, so the new showing accepts one answer again. Skip mode
            // silences Applyed and Denyied but not UserChoice.
            _skipMode = skip;
            _wasClicked = false;
            _speech?.Dispose();

            if (!skipSound)
            {
                if (!skip)
                {
                    AudioManager.PlaySound(AudioManager.eSound.HINT);
                    AudioManager.PlayOneShot(LocalizationKeys.HintDialogCanIHelp);
                }
                else
                {
                    AudioManager.PlayOneShot(LocalizationKeys.DoYouWantToStopTutorial);
                }
            }

            // Activating first runs OnEnable, which sets Time.timeScale to 0, before
            // IsDialogVisible subscribers see true.
            gameObject.SetActive(true);
            IsDialogVisible.Value = true;

            foreach (var tweenChild in tweensPosition)
                tweenChild.PlayForward();
            foreach (var tweenChild in tweensAlpha)
                tweenChild.PlayForward();
        }

        /// <summary>
        /// Скрыть.
        /// </summary>
        public void Hide()
        {
            if (!IsDialogVisible.Value)
                return;

            foreach (var tweenChild in tweensPosition)
                tweenChild.PlayReverse();
            foreach (var tweenChild in tweensAlpha)
                tweenChild.PlayReverse();
            // Only the flag is cleared here. The object stays active until CompleteAnimation
            // deactivates it, and OnDisable then restores Time.timeScale.
            IsDialogVisible.Value = false;
            _speech?.Dispose();
        }

        private void Update()
        {
            // Escape closes without an answer, so UserChoice gets nothing, while Enter counts as
            // the yes button. Both keys are ignored while the dialog is hidden.
            if (Input.GetKeyDown(KeyCode.Escape) && IsDialogVisible.Value)
            {
                Hide();
            }
            if (Input.GetKeyDown(KeyCode.Return) && IsDialogVisible.Value)
            {
                OnApplyedClicked();
            }
        }

        /// <summary>
        /// Подсказка закрыта, показ аниммации полбержден.
        /// </summary>
        public void CompleteAnimation()
        {
            if (!IsDialogVisible.Value && gameObject.activeSelf)
                gameObject.SetActive(false);
        }

        /// <summary>
        /// Нажата кнопка да.
        /// </summary>
        public void OnApplyedClicked()
        {
            // The first answer after Show wins, and clicks on either button are then ignored until
            // the next Show.
            if (_wasClicked)
                return;

            _userChoice.OnNext(true);
            _wasClicked = true;

            if (!_skipMode)
                Applyed?.Invoke();
        }

        /// <summary>
        /// Поток выбора
        /// </summary>
        public IObservable<bool> UserChoice
        {
            get { return _userChoice; }
        }

        private ISubject<bool> _userChoice = new Subject<bool>();

        /// <summary>
        /// Нажата кнопка нет.
        /// </summary>
        public void OnDeniedClicked()
        {
            if (_wasClicked)
                return;
            
            _userChoice.OnNext(false);
            _wasClicked = true;

            if (!_skipMode)
                Denyied?.Invoke();
        }

        public void SubscribeCallbacks(IDialogCallbacks dialogCallbacks)
        {
            // Pair each call with UnSubscribeCallbacks on the same object; subscribing twice makes
            // each callback run twice per answer.
            Applyed += dialogCallbacks.Apply;
            Denyied += dialogCallbacks.Deny;
        }
        
        public void UnSubscribeCallbacks(IDialogCallbacks dialogCallbacks)
        {
            Applyed -= dialogCallbacks.Apply;
            Denyied -= dialogCallbacks.Deny;
        }

        void OnEnable()
        {
            Time.timeScale = 0;
        }

        void OnDisable()
        {
            // Restores normal time whenever the object deactivates, including when it is destroyed
            // while active.
            Time.timeScale = 1;
            _speech?.Dispose();
        }

        private void OnDestroy()
        {
            Applyed = null;
            Denyied = null;
        }
    }
