using System;
using UnityEngine;

namespace MiniGames.Words
{
    /// <summary>
    /// Moves letters: where the held letter is, and when one is taken and dropped.
    /// </summary>
    public interface ILetterAnimation
    {
        IObservable<Vector3> PositionChanged { get; }
        IObservable<Letter> LetterTaken { get; }
        IObservable<Letter> LetterDropped { get; }
    }
}
