// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence, with DOTween's timing of delays, loops and callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal float delay, duration, elapsedDelay, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool relative, started, alive = true, nested;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal UnityEngine.Object target;

        internal Tween()
        {
            DOTween.active.Add(this);
        }

        // Length of all loops, for a tween inside a sequence (where loops are finite).
        internal float FullDuration => duration * loops;

        // DOTween's safe mode: a tween on a destroyed object is dropped silently.
        internal bool TargetGone => !ReferenceEquals(target, null) && target == null;

        // Reads the start values, when the tween first starts.
        internal abstract void Startup();

        // Shows the tween at pos seconds after its start (0..FullDuration).
        internal abstract void Render(float pos);

        // Back to the start values, when an enclosing sequence restarts a loop.
        internal abstract void Rewind();

        internal virtual void DoKill()
        {
            alive = false;
        }

        // The loop pos falls in and the time inside it; the very end stays in the last loop.
        internal int LoopAt(float pos, out float local)
        {
            if (duration <= 0f)
            {
                local = 0f;
                return 0;
            }
            int loop = (int)(pos / duration);
            if (loops > 0 && loop >= loops)
            {
                loop = loops - 1;
            }
            local = Math.Min(pos - loop * duration, duration);
            return loop;
        }

        // One frame of a tween playing on its own: delay, OnStart, value, OnUpdate, OnComplete.
        internal void Advance(float deltaTime)
        {
            if (TargetGone)
            {
                DoKill();
                return;
            }
            if (!started)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                {
                    return;
                }
                deltaTime = elapsedDelay - delay;
                started = true;
                Startup();
                DOTween.Call(onStart);
                if (!alive)
                {
                    return;
                }
            }
            float full = loops < 0 ? float.PositiveInfinity : FullDuration;
            position = Math.Min(position + deltaTime, full);
            Render(position);
            if (alive)
            {
                DOTween.Call(onUpdate);
            }
            if (alive && position >= full)
            {
                DoKill();
                DOTween.Call(onComplete);
            }
        }
    }

    // Moves one value from its start to an end value.
    public class Tweener : Tween
    {
        private readonly Func<bool, Action<float>> startup;
        private Action<float> apply;

        // startup reads the start value (relative or not) and returns the setter for a progress of 0..1.
        internal Tweener(float duration, UnityEngine.Object target, Func<bool, Action<float>> startup)
        {
            this.duration = duration;
            this.target = target;
            this.startup = startup;
        }

        internal override void Startup()
        {
            apply = startup(relative);
        }

        internal override void Render(float pos)
        {
            int loop = LoopAt(pos, out float local);
            float t = duration > 0f ? local / duration : 1f;
            apply(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - t : t);
        }

        internal override void Rewind()
        {
            apply?.Invoke(0f);
        }
    }

    // Plays tweens and callbacks placed on its own timeline.
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float pos, end;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastInsert, local;
        private int loop;

        internal Sequence()
        {
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        // Starts with the tween appended, joined or inserted last (its delay included).
        public Sequence Join(Tween t)
        {
            return Insert(lastInsert, t);
        }

        // The tween leaves independent play; its delay and loops take room on the timeline.
        public Sequence Insert(float atPosition, Tween t)
        {
            t.nested = true;
            DOTween.active.Remove(t);
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            lastInsert = atPosition + t.delay;
            t.delay = 0f;
            return Add(new Item { pos = lastInsert, end = lastInsert + t.FullDuration, tween = t });
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            lastInsert = atPosition;
            return Add(new Item { pos = atPosition, end = atPosition, callback = callback });
        }

        private Sequence Add(Item item)
        {
            items.Add(item);
            duration = Math.Max(duration, item.end);
            return this;
        }

        internal override void Startup()
        {
        }

        internal override void Render(float pos)
        {
            int target = LoopAt(pos, out float time);
            while (loop < target && alive)
            {
                Move(Backward(loop) ? 0f : duration);
                loop++;
                if (!Backward(loop))
                {
                    if (loopType == LoopType.Restart)
                    {
                        RewindItems();
                    }
                    ResetItems();
                }
            }
            if (alive)
            {
                Move(Backward(target) ? duration - time : time);
            }
        }

        internal override void Rewind()
        {
            RewindItems();
            ResetItems();
            loop = 0;
        }

        internal override void DoKill()
        {
            alive = false;
            foreach (Item item in items)
            {
                item.tween?.DoKill();
            }
        }

        private bool Backward(int n)
        {
            return loopType == LoopType.Yoyo && n % 2 == 1;
        }

        // Start values back in reverse order, so the earliest tween on a property wins.
        private void RewindItems()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (Usable(items[i].tween))
                {
                    items[i].tween.Rewind();
                }
            }
            local = 0f;
        }

        private void ResetItems()
        {
            foreach (Item item in items)
            {
                item.done = false;
            }
        }

        private bool Usable(Tween t)
        {
            if (t == null || !t.alive || !t.started)
            {
                return false;
            }
            if (t.TargetGone)
            {
                t.DoKill();
                return false;
            }
            return true;
        }

        // Plays the timeline from the current time to `to`: forwards with callbacks, backwards (yoyo) without.
        private void Move(float to)
        {
            float from = local;
            local = to;
            if (to < from)
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    Item it = items[i];
                    if (Usable(it.tween) && it.pos <= from && it.end >= to)
                    {
                        it.tween.Render(Math.Max(to - it.pos, 0f));
                    }
                }
                return;
            }
            for (int i = 0; i < items.Count && alive; i++)
            {
                Item it = items[i];
                if (it.done || to < it.pos)
                {
                    continue;
                }
                it.done = true;
                if (it.callback != null)
                {
                    DOTween.Call(it.callback);
                    continue;
                }
                Tween t = it.tween;
                if (!t.started && t.alive && !t.TargetGone)
                {
                    t.started = true;
                    t.Startup();
                    DOTween.Call(t.onStart);
                }
                if (!Usable(t))
                {
                    continue;
                }
                it.done = to >= it.end;
                // At its end a tween is shown at its full length exactly (the difference of the two times may fall short).
                t.Render(it.done ? t.FullDuration : to - it.pos);
                DOTween.Call(t.onUpdate);
                if (it.done)
                {
                    DOTween.Call(t.onComplete);
                }
            }
        }
    }
}
