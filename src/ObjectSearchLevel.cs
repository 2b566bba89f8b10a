/*
 * Exposes the clicks in a level scene as streams. GetOrAddComponent puts a pointer-click trigger
 * on each object that needs one. Every property read builds new merged streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class ObjectSearchLevel : MonoBehaviour
{
	public List<GameObject> items;

	public IObservable<GameObject> Clicked
	{
		get
		{
			// Each item's click emits that item.
			return Observable.Merge(items.Select(
				x => x
					.GetOrAddComponent<UniRx.Triggers.ObservablePointerClickTrigger>()
					.OnPointerClickAsObservable()
					.Select(_ => x)));
		}
	}

	public IObservable<DangerousObject> DangerousClicked
	{
		get
		{
			// Clicking a protector emits the dangerous object it points to, so clicks on either
			// one reach the same handler.
			var protectors = transform.GetComponentsInChildren<ProtectorObject>()
				.Select(x => x.gameObject
					.GetOrAddComponent<UniRx.Triggers.ObservablePointerClickTrigger>()
					.OnPointerClickAsObservable()
					.Select(_ => x.dangetpus));

			var dangerous = transform.GetComponentsInChildren<DangerousObject>()
				.Select(x => x.gameObject
					.GetOrAddComponent<UniRx.Triggers.ObservablePointerClickTrigger>()
					.OnPointerClickAsObservable()
					.Select(_ => x));

			var fromProtector = Observable.Merge(protectors)
				.Merge(Observable.Merge(dangerous));

			return fromProtector;
		}
	}
}
