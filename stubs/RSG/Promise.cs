// Stand-in for RSG's Promise (RSG promises library): settles once and runs its handlers at settle time, or at once if already settled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace RSG
{
    public class Promise : IPromise
    {
        private readonly Promise<bool> core = new Promise<bool>();

        public PromiseState CurState => core.CurState;

        public void Resolve() => core.Resolve(true);

        public void Reject(Exception ex) => core.Reject(ex);

        public IPromise Then(Action onResolved) => core.Then(_ => onResolved());

        public IPromise Then(Func<IPromise> onResolved) => core.Then(_ => onResolved());

        public IPromise Catch(Action<Exception> onRejected) => core.Catch(onRejected);

        public void Done(Action onResolved = null) => core.Done(_ => onResolved?.Invoke(), Rethrow);

        void IPromise.Subscribe(Action onResolved, Action<Exception> onRejected) => core.Subscribe(_ => onResolved(), onRejected);

        private static void Rethrow(Exception ex) => ExceptionDispatchInfo.Capture(ex).Throw();

        public static IPromise Resolved()
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        public static IPromise Rejected(Exception ex)
        {
            var promise = new Promise();
            promise.Reject(ex);
            return promise;
        }

        public static IPromise All(params IPromise[] promises) { return All((IEnumerable<IPromise>)promises); }

        public static IPromise All(IEnumerable<IPromise> promises)
        {
            var all = new Promise();
            var list = promises.ToList();
            var left = list.Count;
            if (left == 0)
                all.Resolve();
            foreach (var promise in list)
                promise.Subscribe(() => { if (--left == 0 && all.CurState == PromiseState.Pending) all.Resolve(); },
                    ex => { if (all.CurState == PromiseState.Pending) all.Reject(ex); });
            return all;
        }
    }
}
