using System;
using UniRx;

namespace MiniGames.Puzzle {
    /// <summary>
    /// Scatters the pieces before the puzzle is played.
    /// </summary>
    public interface IPuzzleMover {
        IObservable<FragmentObject[]> Move(FragmentObject[] fragments);
        IObservable<Unit> Hide();
    }
}
