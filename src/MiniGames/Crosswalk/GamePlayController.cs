/*
 * Base for the mode controllers: Init routes the field's crosswalk and semaphore clicks to the
 * abstract handlers and then calls InitGameplay. Subclasses report the result through _win, which
 * is exposed as Win.
 */
using System; 
using UniRx;

namespace MiniGames.Crosswalk
{
    public abstract class GamePlayController
    {
        CompositeDisposable _subscriptions = new CompositeDisposable();

        protected ISubject<bool> _win = new Subject<bool>();
        
        
        public IObservable<bool> Win
        {
            get { return _win; }
        }

        public void Init(GameField gameField, Mission mission)
        {
            // Subscribing before InitGameplay means clicks made during setup already reach the
            // handlers.
            gameField.CrosswalksClicked.Subscribe(OnCrosswalkClicked).AddTo(_subscriptions);
            gameField.SemaphoreClicked.Subscribe(OnSemaphoreClicked).AddTo(_subscriptions);
            InitGameplay(mission, gameField);
        }

        protected abstract void OnCrosswalkClicked(CrosswalkInstance crosswalkInstance);
        protected abstract void OnSemaphoreClicked(Semaphore semaphore);
        protected abstract void InitGameplay(Mission mission, GameField gameField);
    }
}
