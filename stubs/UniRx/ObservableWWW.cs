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
        public static IObservable<string> Get(string url) { return Fetch(() => new WWW(url)); }

        public static IObservable<string> Post(string url, byte[] postData, Dictionary<string, string> headers)
        {
            return Fetch(() => new WWW(url, postData, headers));
        }

        private static IObservable<string> Fetch(Func<WWW> start)
        {
            return Rx.Create<string>(observer =>
            {
                var www = start();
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
        public WWWErrorException(WWW www) : base(www.error) { RawErrorMessage = www.error; Text = www.text; }

        public string RawErrorMessage { get; private set; }

        public string Text { get; private set; }

        public override string ToString() { return RawErrorMessage + " " + Text; }
    }
}
