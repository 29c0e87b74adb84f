// Plain stand-in for DOTween, written from this project's calls: tweens and sequences with linear
// easing, advanced each frame by Time.deltaTime from a hidden behaviour. Start values are read
// when a tween starts.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
    /// <summary>
    /// Only two of DOTween's four rotate modes exist here; FastBeyond360 and WorldAxisAdd are
    /// missing.
    /// </summary>
    public enum RotateMode { Fast, LocalAxisAdd }

    public abstract class Tween
    {
        internal object target;
        internal float delay, elapsed, position = -1f;
        internal int loops = 1, loop;
        internal LoopType loopType;
        internal bool relative, started, killed;

        internal abstract float Length { get; }
        internal abstract void Begin();
        internal abstract void Move(float from, float to);

        public void Kill() => killed = true;
        public float Duration() => loops < 0 ? float.PositiveInfinity : Length * loops;

        internal void Goto(float to)
        {
            Move(position, to);
            position = to;
        }

        bool Backward(int l) => loopType == LoopType.Yoyo && l % 2 == 1;

        /// <summary>
        /// Moves on by dt; true once the tween is complete or killed.
        /// </summary>
        internal bool Advance(float dt)
        {
            if (killed) return true;
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f) return false;
                dt = -delay;
                delay = 0f;
            }
            if (!started) { started = true; Begin(); }
            float len = Length;
            elapsed += dt;
            if (len <= 0f) { Goto(0f); return true; }
            while (loop < (int)(elapsed / len))
            {
                Goto(Backward(loop) ? 0f : len);
                if (++loop == loops) return true;
                if (loopType == LoopType.Restart) { Goto(0f); position = -1f; }
            }
            float local = elapsed - loop * len;
            Goto(Backward(loop) ? len - local : local);
            return false;
        }
    }

    /// <summary>
    /// Moves a Vector3 from its start to its end; a shake ends where it began.
    /// </summary>
    public class Tweener : Tween
    {
        internal Func<Vector3> getter;
        internal Action<Vector3> setter;
        internal Vector3 end, from, to;
        internal float length, shake;
        internal bool shortest;

        internal override float Length => length;

        internal override void Begin()
        {
            from = getter();
            to = relative ? from + end : end;
            if (shortest) from = new Vector3(Near(from.x, to.x), Near(from.y, to.y), Near(from.z, to.z));
        }

        static float Near(float angle, float to)
        {
            float d = (to - angle) % 360f;
            return to - (d > 180f ? d - 360f : d < -180f ? d + 360f : d);
        }

        /// <summary>
        /// Eases linearly, unlike DOTween, whose default ease is OutQuad, and there is no SetEase
        /// to change it.
        /// </summary>
        internal override void Move(float a, float b)
        {
            float t = length > 0f ? b / length : 1f;
            if (shake > 0f)
                setter(t < 1f ? from + new Vector3(UnityEngine.Random.Range(-shake, shake), UnityEngine.Random.Range(-shake, shake), 0f) * (1f - t) : from);
            else
                setter(from + (to - from) * t);
        }
    }

    public class Sequence : Tween
    {
        class Item { public float at; public Tween tween; public Action callback; }
        readonly List<Item> items = new List<Item>();
        float lastAt;

        internal override float Length
        {
            get
            {
                float l = 0f;
                foreach (Item i in items) l = MathF.Max(l, i.at + (i.tween?.Length ?? 0f));
                return l;
            }
        }

        public Sequence Append(Tween t)
        {
            lastAt = Length;
            return Insert(lastAt, t);
        }

        public Sequence Join(Tween t) => Insert(lastAt, t);

        public Sequence Insert(float at, Tween t)
        {
            DOTween.Tweens.Remove(t);
            items.Add(new Item { at = at, tween = t });
            return this;
        }

        public Sequence InsertCallback(float at, Action callback)
        {
            items.Add(new Item { at = at, callback = callback });
            return this;
        }

        internal override void Begin() { }

        /// <summary>
        /// Forward, the parts the move reaches run in order and callbacks fire; backward, the parts
        /// already started run in reverse order.
        /// </summary>
        internal override void Move(float from, float to)
        {
            bool forward = to >= from;
            for (int n = 0; n < items.Count; n++)
            {
                Item i = items[forward ? n : items.Count - 1 - n];
                if (i.callback != null)
                {
                    if (forward && i.at > from && i.at <= to) i.callback();
                    continue;
                }
                float len = i.tween.Length;
                if (forward ? to < i.at || from > i.at + len : to > i.at + len || from < i.at || !i.tween.started) continue;
                if (!i.tween.started) { i.tween.started = true; i.tween.Begin(); }
                i.tween.Goto(Mathf.Clamp(to - i.at, 0f, len));
            }
        }
    }

    class TweenRunner : MonoBehaviour
    {
        internal readonly List<Tween> tweens = new List<Tween>();

        void Update()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if ((t.target is UnityEngine.Object o && o == null) || t.Advance(Time.deltaTime)) tweens.Remove(t);
            }
        }
    }

    public static class DOTween
    {
        static TweenRunner runner;

        internal static List<Tween> Tweens
        {
            get
            {
                if (runner == null) runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
                return runner.tweens;
            }
        }

        internal static T Add<T>(T t, object target) where T : Tween
        {
            t.target = target;
            Tweens.Add(t);
            return t;
        }

        /// <summary>
        /// Only creates the runner; all three settings are ignored, unlike DOTween.Init.
        /// </summary>
        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) => _ = Tweens;

        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) =>
            Add(new Tweener { getter = getter, setter = setter, end = endValue, length = duration }, null);

        public static Sequence Sequence() => Add(new Sequence(), null);

        internal static void Kill(object target) => Tweens.ForEach(t => t.killed |= t.target == target);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            Tweener t = DOTween.To(getter, setter, end, duration);
            t.target = target;
            return t;
        }

        public static Tweener DOMove(this Transform t, Vector3 end, float duration) =>
            To(t, () => t.position, v => t.position = v, end, duration);

        public static Tweener DOMoveX(this Transform t, float end, float duration) =>
            To(t, () => t.position, v => t.position = new Vector3(v.x, t.position.y, t.position.z), new Vector3(end, 0f, 0f), duration);

        public static Tweener DOMoveY(this Transform t, float end, float duration) =>
            To(t, () => t.position, v => t.position = new Vector3(t.position.x, v.y, t.position.z), new Vector3(0f, end, 0f), duration);

        public static Tweener DOLocalMoveX(this Transform t, float end, float duration) =>
            To(t, () => t.localPosition, v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z), new Vector3(end, 0f, 0f), duration);

        public static Tweener DOScale(this Transform t, Vector3 end, float duration) =>
            To(t, () => t.localScale, v => t.localScale = v, end, duration);

        public static Tweener DOScaleY(this Transform t, float end, float duration) =>
            To(t, () => t.localScale, v => t.localScale = new Vector3(t.localScale.x, v.y, t.localScale.z), new Vector3(0f, end, 0f), duration);

        public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(To(t, () => t.WorldEuler, v => t.rotation = Quaternion.Euler(v), end, duration), mode);

        public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(To(t, () => t.localEuler, v => t.localEuler = v, end, duration), mode);

        static Tweener Rotate(Tweener t, RotateMode mode)
        {
            t.relative = mode == RotateMode.LocalAxisAdd;
            t.shortest = mode == RotateMode.Fast;
            return t;
        }

        /// <summary>
        /// Jitters x and y only, by a fresh random offset each frame that shrinks linearly, where
        /// DOTween's shake also moves z and follows vibrato and randomness.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength)
        {
            Tweener tween = To(t, () => t.position, v => t.position = v, Vector3.zero, duration);
            tween.shake = strength;
            return tween;
        }

        public static void DOKill(this Transform t) => DOTween.Kill(t);

        public static Tweener DOFade(this Image image, float end, float duration) =>
            To(image, () => new Vector3(image.color.a, 0f, 0f), v => image.color = new Color(image.color.r, image.color.g, image.color.b, v.x), new Vector3(end, 0f, 0f), duration);

        public static void DOKill(this Image image) => DOTween.Kill(image);
    }
}
