using System;
using UniRx;
using UnityEngine;

/// <summary>
/// Компонент, инициализируемый при запуске.
/// </summary>
public class InitableBehaviour: MonoBehaviour
{
	/// <summary>
	/// The default completes at once without emitting, so Launcher moves straight to the next
	/// behaviour. Overrides should complete only when their setup is finished.
	/// </summary>
	public virtual IObservable<Unit> Init()
	{
		return Observable.Empty<Unit>();
	}
}
