// Stand-in for RSG's Promise<T> (RSG promises library): settles once with a value or an exception and runs its handlers at settle time, or at once if already settled.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace RSG
{
    public class Promise<T> : IPromise<T>
    {
        private List<(Action<T> resolved, Action<Exception> rejected)> handlers = new List<(Action<T>, Action<Exception>)>();
        private T value;
        private Exception error;

        public PromiseState CurState { get; private set; }

        public void Resolve(T value) => Settle(PromiseState.Resolved, value, null);

        public void Reject(Exception ex) => Settle(PromiseState.Rejected, default, ex);

        private void Settle(PromiseState state, T value, Exception ex)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to settle a promise that is already " + CurState);
            CurState = state;
            this.value = value;
            error = ex;
            var settled = handlers;
            handlers = null;
            ExceptionDispatchInfo failure = null;
            foreach (var handler in settled)
                try { Run(handler.resolved, handler.rejected); }
                catch (Exception e) { failure ??= ExceptionDispatchInfo.Capture(e); }
            failure?.Throw();
        }

        private void Run(Action<T> onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved)
                onResolved(value);
            else
                onRejected(error);
        }

        internal void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Pending)
                handlers.Add((onResolved, onRejected));
            else
                Run(onResolved, onRejected);
        }

        void IPromise<T>.Subscribe(Action<T> onResolved, Action<Exception> onRejected) => Subscribe(onResolved, onRejected);

        private static bool Try<R>(Func<R> handler, Action<Exception> reject, out R result)
        {
            try
            {
                result = handler();
                return true;
            }
            catch (Exception ex)
            {
                result = default;
                reject(ex);
                return false;
            }
        }

        private static bool Try(Action handler, Action<Exception> reject) => Try(() => { handler(); return true; }, reject, out _);

        public IPromise Then(Action<T> onResolved) => Then(onResolved, null);

        public IPromise Then(Action<T> onResolved, Action<Exception> onRejected) => Then(v => { onResolved(v); return Promise.Resolved(); }, onRejected);

        public IPromise Then(Func<T, IPromise> onResolved) => Then(onResolved, null);

        private IPromise Then(Func<T, IPromise> onResolved, Action<Exception> onRejected)
        {
            var next = new Promise();
            Subscribe(v => { if (Try(() => onResolved(v), next.Reject, out var result)) result.Subscribe(next.Resolve, next.Reject); },
                ex => { if (onRejected == null || Try(() => onRejected(ex), next.Reject)) next.Reject(ex); });
            return next;
        }

        public IPromise<U> Then<U>(Func<T, IPromise<U>> onResolved)
        {
            var next = new Promise<U>();
            Subscribe(v => { if (Try(() => onResolved(v), next.Reject, out var result)) result.Subscribe(next.Resolve, next.Reject); }, next.Reject);
            return next;
        }

        public IPromise<U> Then<U>(Func<T, U> transform)
        {
            var next = new Promise<U>();
            Subscribe(v => { if (Try(() => transform(v), next.Reject, out var result)) next.Resolve(result); }, next.Reject);
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            Subscribe(_ => next.Resolve(), ex => { if (Try(() => onRejected(ex), next.Reject)) next.Resolve(); });
            return next;
        }

        public void Done(Action<T> onResolved, Action<Exception> onRejected) => Subscribe(onResolved, onRejected);

        public IPromise<T> Finally(Action onComplete)
        {
            var next = new Promise<T>();
            Subscribe(v => { if (Try(onComplete, next.Reject)) next.Resolve(v); }, ex => { if (Try(onComplete, next.Reject)) next.Reject(ex); });
            return next;
        }

        public static IPromise<T> Resolved(T value)
        {
            var promise = new Promise<T>();
            promise.Resolve(value);
            return promise;
        }

        public static IPromise<T> Rejected(Exception ex)
        {
            var promise = new Promise<T>();
            promise.Reject(ex);
            return promise;
        }
    }
}
