// Stand-in for DOTween (namespace DG.Tweening), which can't be had here: linear tweens of a float that
// advance with the engine stand-in's frames, with yoyo loops, a completion callback and a kill by target.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear
    }

    public enum LoopType
    {
        Yoyo
    }

    public static class DOTween
    {
        internal static readonly List<Tweener> running = new List<Tweener>();

        public static Ease defaultEaseType;

        public static void Init()
        {
        }

        internal static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            Tweener tweener = new Tweener(getter, setter, endValue, duration);
            running.Add(tweener);
            return tweener;
        }

        internal static void Tick(float seconds)
        {
            foreach (Tweener tweener in running.ToArray())
            {
                if (tweener.Advance(seconds)) running.Remove(tweener);
            }
        }
    }

    public class Tweener
    {
        readonly Func<float> getter;
        readonly Action<float> setter;
        readonly float endValue;
        readonly float duration;
        internal object target;
        float startValue;
        float elapsed = -1;
        int loops = 1;
        TweenCallback onComplete;

        internal Tweener(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        /// <summary>Yoyo: each odd loop goes back from the end value to the start.</summary>
        public Tweener SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        // The start value is read on the first frame, as DOTween does. True once the tween is over.
        internal bool Advance(float seconds)
        {
            if (elapsed < 0)
            {
                startValue = getter();
                elapsed = 0;
            }
            elapsed = Math.Min(elapsed + seconds, duration * loops);
            bool over = elapsed >= duration * loops;
            int loop = over ? loops - 1 : (int)(elapsed / duration);
            float part = over ? 1 : (elapsed - loop * duration) / duration;
            setter(loop % 2 == 0 ? startValue + (endValue - startValue) * part : endValue + (startValue - endValue) * part);
            if (!over) return false;
            onComplete?.Invoke();
            return true;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            Tweener tweener = DOTween.To(() => target.volume, value => target.volume = value, endValue, duration);
            tweener.target = target;
            return tweener;
        }

        /// <summary>Stops the target's running tweens where they stand, without their OnComplete.</summary>
        public static int DOKill(this Component target) =>
            DOTween.running.RemoveAll(tweener => tweener.target == target);
    }
}
