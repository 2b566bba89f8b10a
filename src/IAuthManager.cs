using System;

/// <summary>
/// Gives the player's id; Request completes once it is known.
/// </summary>
public interface IAuthManager
{
    string UserName { get; }

    IObservable<string> Request();
}
