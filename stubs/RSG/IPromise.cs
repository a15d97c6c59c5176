// Stand-in for RSG's IPromise (RSG promises library): a promise without a value.
using System;

namespace RSG
{
    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise Catch(Action<Exception> onRejected);
        void Done(Action onResolved = null);
        internal void Subscribe(Action onResolved, Action<Exception> onRejected);
    }
}
