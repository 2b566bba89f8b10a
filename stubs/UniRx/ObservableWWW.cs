// Stand-in for UniRx's ObservableWWW: a WWW request as an observable of its text, completing in
// the frame loop once the request is done; an HTTP or network error is an OnError.
using System;
using System.Collections.Generic;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class ObservableWWW
    {
        public static IObservable<string> Post(string url, byte[] postData, Dictionary<string, string> headers)
        {
            return Rx.Create<string>(observer =>
            {
                var www = new WWW(url, postData, headers);
                var subscription = new System.Reactive.Disposables.SerialDisposable();
                Action check = null;
                check = () =>
                {
                    if (!www.isDone)
                    {
                        subscription.Disposable = Frames.After(1, check);
                        return;
                    }
                    if (!string.IsNullOrEmpty(www.error)) observer.OnError(new WWWErrorException(www));
                    else
                    {
                        observer.OnNext(www.text);
                        observer.OnCompleted();
                    }
                };
                subscription.Disposable = Frames.After(1, check);
                return subscription;
            });
        }
    }

    public class WWWErrorException : Exception
    {
        public WWWErrorException(WWW www) : base(www.error) { }
    }
}
