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

        /// <summary>Length of all loops, for a tween inside a sequence (where loops are finite).</summary>
        internal float FullDuration => duration * loops;

        /// <summary>DOTween's safe mode: a tween on a destroyed object is dropped silently.</summary>
        internal bool TargetGone => !ReferenceEquals(target, null) && target == null;

        /// <summary>Reads the start values, when the tween first starts.</summary>
        internal abstract void Startup();

        /// <summary>Shows the tween at pos seconds after its start (0..FullDuration).</summary>
        internal abstract void Render(float pos);

        /// <summary>Back to the start values, when an enclosing sequence restarts a loop.</summary>
        internal abstract void Rewind();

        internal virtual void DoKill()
        {
            alive = false;
        }

        /// <summary>The loop pos falls in and the time inside it; the very end stays in the last loop.</summary>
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

        /// <summary>One frame of a tween playing on its own: delay, OnStart, value, OnUpdate, OnComplete.</summary>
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

    /// <summary>Moves one value from its start to an end value.</summary>
    public class Tweener : Tween
    {
        readonly Func<bool, Action<float>> startup;
        Action<float> apply;

        /// <param name="startup">Reads the start value (relative or not) and returns the setter for a progress of 0..1.</param>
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

    /// <summary>Plays tweens and callbacks placed on its own timeline.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float pos, end;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsert, local;
        int loop;

        internal Sequence()
        {
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        /// <summary>Starts with the tween appended, joined or inserted last (its delay included).</summary>
        public Sequence Join(Tween t)
        {
            return Insert(lastInsert, t);
        }

        /// <summary>The tween leaves independent play; its delay and loops take room on the timeline.</summary>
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

        Sequence Add(Item item)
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

        bool Backward(int n)
        {
            return loopType == LoopType.Yoyo && n % 2 == 1;
        }

        /// <summary>Start values back in reverse order, so the earliest tween on a property wins.</summary>
        void RewindItems()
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

        void ResetItems()
        {
            foreach (Item item in items)
            {
                item.done = false;
            }
        }

        bool Usable(Tween t)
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

        /// <summary>Plays the timeline from the current time to `to`: forwards with callbacks, backwards (yoyo) without.</summary>
        void Move(float to)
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
