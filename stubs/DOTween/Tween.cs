// Stand-in for DOTween's Tween, Tweener and Sequence: tweens that the runner advances frame by frame (delay, ease, loops,
// start, update, complete and kill callbacks), and the controls the game calls on them.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal Ease ease = Ease.Unset;
        internal bool autoKill = true, playing = true, started, complete, active = true;
        internal object target;
        internal Sequence sequence;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;

        // The time from the start of the delay to the end of the last loop.
        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : delay + duration * loops; } }
        internal virtual void Startup() { }
        internal abstract void Render(float position);

        // Sets the tween at t seconds after its delay began: starts it, renders it, and completes it at its end.
        internal void Goto(float t)
        {
            elapsed = t;
            if (t < delay || complete) return;
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            float local = t - delay;
            bool done = loops >= 0 && local >= duration * loops;
            Render(done || duration <= 0f ? duration : local % duration);
            onUpdate?.Invoke();
            if (done)
            {
                complete = true;
                playing = false;
                onComplete?.Invoke();
                if (autoKill && sequence == null) Kill();
            }
        }

        internal virtual void Rewind()
        {
            elapsed = 0f;
            complete = false;
            if (started) Render(0f);
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) Complete();
            if (!active) return;
            active = playing = false;
            DOTween.tweens.Remove(this);
            onKill?.Invoke();
            (this as Sequence)?.KillChildren();
        }

        public void Complete()
        {
            if (active && !complete && loops >= 0) Goto(FullDuration);
        }

        public void Restart(bool includeDelay = true)
        {
            if (!active) return;
            Rewind();
            if (!includeDelay) elapsed = delay;
            playing = true;
        }

        public YieldInstruction WaitForCompletion() { return DOTween.Runner.StartCoroutine(WaitFor()); }
        System.Collections.IEnumerator WaitFor()
        {
            while (active && !complete) yield return null;
        }
    }

    public abstract class Tweener : Tween
    {
        public abstract Tweener ChangeEndValue(object newEndValue, bool snapStartValue = false);
    }

    // A tween of one value read and written through a getter and a setter.
    sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        T start, end;
        bool captured;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Startup()
        {
            if (!captured) start = getter();
            captured = true;
        }

        internal override void Render(float position) { setter(lerp(start, end, EaseManager.Evaluate(ease, position, duration))); }

        public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue = false)
        {
            end = newEndValue is T v ? v : (T)Convert.ChangeType(newEndValue, typeof(T));
            if (snapStartValue || !captured) start = getter();
            captured = true;
            Rewind();
            return this;
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) { return Insert(duration, t); }
        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.tweens.Remove(t);
            t.sequence = this;
            children.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        internal override void Render(float position)
        {
            foreach (var child in children.ToArray())
            {
                if (position >= child.Key && child.Value.active) child.Value.Goto(Math.Min(position - child.Key, child.Value.FullDuration));
            }
        }

        internal override void Rewind()
        {
            for (int i = children.Count - 1; i >= 0; i--) children[i].Value.Rewind();
            elapsed = 0f;
            complete = false;
        }

        internal void KillChildren()
        {
            foreach (var child in children) child.Value.Kill();
        }
    }
}
