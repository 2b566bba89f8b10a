using System;
using UniRx;
using UnityEngine;

/// <summary>
/// Points the player at an object to find.
/// </summary>
public interface IObjectSearchHighlighter
{
    IObservable<Unit> Highlight(GameObject target);
}
