// Stand-in for the DOTween plugin: Sequence, tweens and callbacks laid out on a timeline.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Runs its tweens and callbacks at their places on one timeline. A nested tween reads its
    /// start value when the timeline first reaches it; it is no longer a tween of its own (Kill and
    /// DOKill leave it to its sequence).
    /// </summary>
    public sealed class Sequence : Tween
    {
        sealed class Entry
        {
            public double time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Entry> entries = new List<Entry>();

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(double at, Tween t)
        {
            // This stub drops an addition it refuses without a word, while DOTween also refuses it
            // but logs an error saying why.
            if (t == null || !t.active || t.parent != null || t == this || started) return;
            t.parent = this;
            t.speedBased = false;
            if (t.loops < 0) t.loops = 1;
            AddEntry(new Entry { time = at, tween = t });
            duration = (float)Math.Max(duration, at + t.delay + t.TotalDuration);
        }

        internal void AddCallback(double at, TweenCallback callback)
        {
            if (started) return;
            AddEntry(new Entry { time = at, callback = callback });
            duration = (float)Math.Max(duration, at);
        }

        void AddEntry(Entry entry)
        {
            int i = entries.Count;
            while (i > 0 && entries[i - 1].time > entry.time) i--;
            entries.Insert(i, entry);
        }

        internal override void Goto(double newPosition)
        {
            double total = TotalDuration;
            if (newPosition < 0) newPosition = 0;
            if (newPosition > total) newPosition = total;
            double oldPosition = position;
            bool first = !reached;
            position = newPosition;
            reached = true;
            bool atEnd = !double.IsInfinity(total) && newPosition >= total - Epsilon;
            if (!atEnd && complete) complete = false;

            Locate(oldPosition, false, out int oldLoop, out double oldFraction);
            Locate(newPosition, atEnd, out int newLoop, out double newFraction);
            if (first || newLoop <= oldLoop)
            {
                RunTimeline(TimelineAt(newLoop, newFraction));
            }
            else
            {
                RunTimeline(TimelineAt(oldLoop, 1));
                int from = Math.Max(oldLoop + 1, newLoop - 100);
                for (int loop = from; loop <= newLoop && active; loop++)
                {
                    if (loopType != LoopType.Yoyo) Rewind();
                    RunTimeline(TimelineAt(loop, loop < newLoop ? 1 : newFraction));
                }
            }
            if (!active) return;
            Call(onUpdate);
            if (!active) return;
            if (atEnd) Finish();
        }

        void Locate(double at, bool atEnd, out int loop, out double fraction)
        {
            if (atEnd) { loop = Math.Max(loops - 1, 0); fraction = 1; return; }
            if (duration <= 0f) { loop = 0; fraction = 1; return; }
            loop = (int)Math.Floor(at / duration);
            fraction = (at - (double)loop * duration) / duration;
        }

        double TimelineAt(int loop, double fraction)
        {
            bool forward = !(loopType == LoopType.Yoyo && loop % 2 == 1);
            double f = forward ? fraction : 1 - fraction;
            if (ease != Ease.Linear) f = EaseCurve.Evaluate(ease, (float)f);
            return duration * f;
        }

        /// <summary>Puts every nested tween back to its start for a new loop.</summary>
        void Rewind()
        {
            for (int i = entries.Count - 1; i >= 0 && active; i--)
            {
                Entry e = entries[i];
                if (e.callback != null) e.fired = false;
                else if (e.tween.active && e.tween.reached && e.tween.position > 0) e.tween.Goto(0);
            }
        }

        void RunTimeline(double time)
        {
            foreach (Entry e in entries.ToArray())
            {
                if (!active) return;
                if (e.callback != null)
                {
                    if (!e.fired && time >= e.time - Epsilon)
                    {
                        e.fired = true;
                        Call(e.callback);
                    }
                    else if (e.fired && time < e.time - Epsilon) e.fired = false;
                    continue;
                }
                Tween child = e.tween;
                if (!child.active) continue;
                double local = time - e.time - child.delay;
                if (local < -Epsilon)
                {
                    if (child.reached && child.position > 0) child.Goto(0);
                    continue;
                }
                if (!child.Startup()) return;
                double clamped = Math.Min(Math.Max(local, 0), child.TotalDuration);
                if (child.reached && child.position == clamped) continue;
                child.Goto(clamped);
            }
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (Entry e in entries)
                if (e.tween != null && e.tween.active) e.tween.Deactivate();
        }
    }
}
