// Stand-in for RSG's IPromise<T> (RSG promises library): a promise of a value.
using System;

namespace RSG
{
    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise Then(Action<T> onResolved, Action<Exception> onRejected);
        IPromise Then(Func<T, IPromise> onResolved);
        IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved);
        IPromise<U> Then<U>(Func<T, U> transform);
        IPromise Catch(Action<Exception> onRejected);
        void Done(Action<T> onResolved, Action<Exception> onRejected);
        IPromise<T> Finally(Action onComplete);
        internal void Subscribe(Action<T> onResolved, Action<Exception> onRejected);
    }
}
