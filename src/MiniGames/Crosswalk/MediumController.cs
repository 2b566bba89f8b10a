/*
 * Medium-mode controller with empty handlers and setup; clicks reach it through GamePlayController
 * but change nothing here.
 */
using UniRx;

namespace MiniGames.Crosswalk
{
    public class MediumController : GamePlayController
    {
        protected override void OnCrosswalkClicked(CrosswalkInstance crosswalkInstance)
        {
        }

        protected override void OnSemaphoreClicked(Semaphore semaphore)
        {
        }

        protected override void InitGameplay(Mission mission, GameField gameField)
        {
        }
    }
}
