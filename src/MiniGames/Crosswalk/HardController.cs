/*
 * Hard-mode controller whose click handlers and setup do nothing, so clicks in this mode change no
 * mission state.
 */
namespace MiniGames.Crosswalk
{
    public class HardController : GamePlayController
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
