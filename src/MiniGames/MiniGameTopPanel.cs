/*
 * Exposes the top bar's tutorial and back buttons as UniRx streams and shows or hides it through
 * _root. Update also feeds the Escape key into the back stream, so keyboard and button reach one
 * handler.
 */
using System;
using UnityEngine;

using UniRx;

namespace MiniGames
{
    public class MiniGameTopPanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject _root;

        public bool IsActive
        {
            get { return _root.gameObject.activeInHierarchy; }
        }

        public void Show(bool state)
        {
            _root.gameObject.SetActive(state);
        }

        private readonly ISubject<Unit> _tutorialClicked = new Subject<Unit>();
        private readonly ISubject<Unit> _backClicked = new Subject<Unit>();

        public IObservable<Unit> TutorialClicked { get { return _tutorialClicked; } }
        public IObservable<Unit> BackClicked { get { return _backClicked; } }
        
        public void OnTutorialButtonClick()
        {
            _tutorialClicked.OnNext(Unit.Default);
        }

        public void OnBackButtonClicked()
        {
            _backClicked.OnNext(Unit.Default);
        }

        private void OnDestroy()
        {
            // Completing both subjects ends every subscription to TutorialClicked and BackClicked
            // once the panel is destroyed.
            _tutorialClicked.OnCompleted();
            _backClicked.OnCompleted();
        }   

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                _backClicked.OnNext(Unit.Default);
            }
        }
    }
}
